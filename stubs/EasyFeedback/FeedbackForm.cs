// Stand-in for Easy Feedback's FeedbackForm: the report being written keeps the files attached to it; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace AeLa.EasyFeedback
{
    public class FeedbackForm : MonoBehaviour
    {
        private Report report;

        public Report CurrentReport => report ??= new Report();
    }

    public class Report
    {
        public readonly List<(string name, byte[] data)> Attachments = new List<(string name, byte[] data)>();

        public void AttachFile(string name, byte[] data)
        {
            Attachments.Add((name, data));
            Debug.Log("Easy Feedback: attached " + name + " (" + (data?.Length ?? 0) + " bytes)");
        }
    }
}
