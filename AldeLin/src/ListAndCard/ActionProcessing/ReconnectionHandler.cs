/*
 * Offers to reconnect when a page action starts while the app is in automatic online/offline mode,
 * is disconnected and has not shown the warning yet. Several early returns skip the offer: no
 * action or an excluded action type, a call on the caller thread, an open modal dialog, or a
 * stored "no" answer. If the user agrees, pending change log items are uploaded and synchronized
 * synchronously. IsReconnectingByUserInProgress stays set for the whole prompt loop.
 */
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.WebService.Caller;
using System;
using System.Linq;
using AldeLin.Database;
using AldeLin.Resources.Strings;

namespace AldeLin.ListAndCard.ActionProcessing
{
  public class ReconnectionHandler
  {
    #region Data members

    private ModalDialogHandlerBase _ModalDialogHandler;
    private IConnectionStateManager _ConnectionStateManager;

    #endregion

    #region Construct

    public ReconnectionHandler(ModalDialogHandlerBase modalDialogHandler, IConnectionStateManager connectionStateManager)
    {
      _ModalDialogHandler = modalDialogHandler;
      _ConnectionStateManager = connectionStateManager;
    }

    #endregion

    #region Reconnect

    public void ReconnectIfNeeded(RunningType runningType, PageActionTypeInfo typeInfo, IProgressView progressView, Object owner)
    {
      if (typeInfo == null || typeInfo.Type == PageActionType.AddHome || typeInfo.Type == PageActionType.AddHomeAndPages || typeInfo.Type == PageActionType.Restore || typeInfo.Type == PageActionType.OpenSync)
        return;
      
      if (runningType == RunningType.CallerThread)
        return;

      // Checked again on every action, so once the warning has been displayed, later actions
      // return here.
      if (!_ConnectionStateManager.IsAutoOnlineOfflineMode || _ConnectionStateManager.IsConnected || _ConnectionStateManager.IsReconnectWarningDisplayed)
        return;

      if (_ModalDialogHandler.IsModalDialogShowing)
        return;

      string rememberId = DontAskOrRememberHelper.Id.ConnectionLostWarning.ToString();
      if (DontAskOrRememberHelper.LoadSetting(rememberId) == AnswerStored.NO)
        return;

      try
      {
        _ConnectionStateManager.IsReconnectingByUserInProgress = true;

        // Loops only when the upload fails with a disconnection error; every other outcome leaves
        // the loop.
        while (true)
        {
          bool answer = progressView.ShowQuestionWithCheckbox(Strings.WARNING_TITLE, Strings.RECONNECTION_WARNING, Strings.QUESTION_DIALOG_REMEMBER,
            (yes, isChecked) =>
            {
              // The remember setting is saved only when the user answers no with the checkbox
              // ticked, which silences the warning at the guard above.
              if (!yes & isChecked)
                DontAskOrRememberHelper.SaveSetting(rememberId, false);
            }, owner);
          _ConnectionStateManager.IsReconnectWarningDisplayed = true;

          if (!answer)        // No
            break;

          // Connected-offline mode skips the upload even after a yes.
          if (_ConnectionStateManager.IsConnectedOffline)
          {
            break;
          }

          try
          {
            var visibleChangeLogItems = new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.UploadedNeededPendingOnly).ToList();
            var synchResultListener = new SynchResultListenerBase();
            var uploadResultListener = new UploadResultListenerBase();
            var offlineChangeUploader = new OfflineChangeUploader(uploadResultListener, progressView, isSynchronous: true);
            var offlineChangeSynchronizer = new OfflineChangeSynchronizer(synchResultListener, progressView, offlineChangeUploader, isSynchronous: true);
            offlineChangeSynchronizer.SetChangeLogItems(visibleChangeLogItems);
            offlineChangeSynchronizer.SynchChangeLogItems(false, true);

            try
            {
              // The upload listener's exception takes precedence over the synchronizer's. A
              // disconnection error shows the error and asks again, while any other error ends the
              // attempt.
              Exception ex = uploadResultListener.UnknownException ?? synchResultListener.UnknownException;
              if (ex != null)
              {
                progressView.ShowError(ex, owner);

                if (AldeLinServiceCaller.IsDisconnectedException(ex))
                  continue;
                else
                  break;
              }

              Exception exOfChangeLogItem = uploadResultListener.ExceptionOfChangeLogItem ?? synchResultListener.ExceptionOfChangeLogItem;
              if (exOfChangeLogItem != null)
              {
                progressView.ShowError(exOfChangeLogItem, owner);
                break;
              }
            }
            finally
            {
              // Runs on every exit from the inner try, including the continue, so the change log
              // state is refreshed after each attempt.
              _ConnectionStateManager.OnChangeLogItemsChanged();
            }

            break;
          }
          catch (Exception ex)
          {
            Trace.LogError(ex);
            progressView.ShowError(ex, owner);

            break;
          }
        }
      }
      finally
      {
        _ConnectionStateManager.IsReconnectingByUserInProgress = false;
      }
    }

    #endregion
  }
}
