namespace RentaLix
{
    /// <summary>
    /// This class is used to perform Tag Locate operation.
    /// Use to start and stop locating a RFID tag.
    /// </summary>
    public class TagLocate
    {
        AppEngineAndroid appEngineAndroid;
        internal TagLocate(AppEngineAndroid appEngineAndroid)
        {
            this.appEngineAndroid = appEngineAndroid;
        }


            /// <summary>
            /// This method is used to start locating a RFID tag using its unique EPCID.
            /// </summary>
            /// <param name="epcID"> EPC id of the tag to be located</param>
            public void Start(string epcID)
            {
                appEngineAndroid.StartTagLocationing(epcID);
            }

            public void Stop()
            {
                appEngineAndroid.StopTagLocationing();
            }
       
    }
}
