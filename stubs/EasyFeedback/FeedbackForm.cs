// Stand-in for Easy Feedback's FeedbackForm: its key opens a new report and raises OnFormOpened with the form, whose
// listeners attach files to the report; nothing is sent: the log shows what the report holds.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace AeLa.EasyFeedback
{
    public class FeedbackForm : MonoBehaviour
    {
        [Serializable]
        public class FormOpenedEvent : UnityEvent<FeedbackForm> { }

        public KeyCode FeedbackKey = KeyCode.F12;

        public FormOpenedEvent OnFormOpened = new FormOpenedEvent();

        public Report CurrentReport { get; private set; }

        private void Update()
        {
            if (!Input.GetKeyDown(FeedbackKey))
            {
                return;
            }

            CurrentReport = new Report();
            OnFormOpened.Invoke(this);
            foreach ((string name, byte[] data) in CurrentReport.Attachments)
            {
                Debug.Log("Easy Feedback: the report holds " + name + " (" + (data?.Length ?? 0) + " bytes), not sent");
            }
        }
    }

    public class Report
    {
        public readonly List<(string name, byte[] data)> Attachments = new List<(string name, byte[] data)>();

        public void AttachFile(string name, byte[] data)
        {
            Attachments.Add((name, data));
        }
    }
}
