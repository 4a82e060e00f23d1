/*
 * Shows pop-up messages one at a time on a single panel and queues the rest. A message that
 * arrives while the panel is active waits in a list of up to 10. Update is not called by the
 * engine here, so the owner must call it; it shows the oldest waiting message once the panel has
 * become inactive. Each message may carry a click handler whose OnClick zooms the camera on a
 * station or opens a file location.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

internal class PopUpMessageManager
{
    internal abstract class MessageClickHandler
    {
        internal abstract void OnClick();
    }

    internal class ZoomStationClickHandler : MessageClickHandler
    {
        private Station Station;

        internal ZoomStationClickHandler(Station station)
        {
            Station = station;
        }

        internal override void OnClick()
        {
            Game.mGameRoot.ZoomCameraOnStation(Station);
        }
    }

    internal class OpenFolderClickHandler : MessageClickHandler
    {
        private string FileName;

        internal OpenFolderClickHandler(string fileName)
        {
            FileName = fileName;
        }

        internal override void OnClick()
        {
            try
            {
                Application.OpenURL("file://" + FileName);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to open file or folder. " + e.Message);
            }
        }
    }

    private PopUpMessagePanelController PopUpMessagePanelController;
    
    private List<Tuple<string, MessageClickHandler>> Messages = new List<Tuple<string, MessageClickHandler>>();

    internal PopUpMessageManager(PopUpMessagePanelController panelController)
    {
        PopUpMessagePanelController = panelController; 
    }

    internal void ShowMessage(string message, MessageClickHandler clickHandler)
    {
        if (PopUpMessagePanelController.gameObject.activeSelf)
        {
            // Beyond 10 queued messages, new ones are dropped with an error and are never shown.
            if (Messages.Count < 10)
                Messages.Add(new Tuple<string, MessageClickHandler>(message, clickHandler));
            else
                Debug.LogError("Too many messages in pop up message queue.");

            return;
        }

        // When the panel is idle, the message is shown at once without passing through the queue.
        PopUpMessagePanelController.ShowNewMessage(message, clickHandler);
        PopUpMessagePanelController.gameObject.SetActive(true);
    }

    private void ShowMessageFromQueue()
    {
        if (Messages.Count > 0)
        {
            PopUpMessagePanelController.ShowNewMessage(Messages[0].First, Messages[0].Second);
            PopUpMessagePanelController.gameObject.SetActive(true);

            // Messages are shown oldest first, because index 0 is the earliest one queued.
            Messages.RemoveAt(0);
        }
    }

    internal void Update()
    {
        if (!PopUpMessagePanelController.gameObject.activeSelf)
        {
            ShowMessageFromQueue();
        }
    }
}
