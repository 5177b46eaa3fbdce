/*
 * Declares persistence for push-notification hubs: save a Hub, list all hubs, and delete by
 * configuration name.
 */
using AldeLin.PushNotification;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public interface INotificationHubDBManager : IDisposable
    {
        void SaveHub(Hub hub);
        List<Hub> GetPushNotificationHubs();
        void DeleteHub(string configName);
    }
}
