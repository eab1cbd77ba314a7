/*
 * Forwards local notifications, toasts and cancellations to AndroidLocalNotification through a
 * single kept singleton instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuavoTo
{
    public class NotificationManager : SingletonMonoBehaviour<NotificationManager>
    {

        public void Awake()
        {
            // 複数個作成された場合は、2個目以降は削除
            if (this != Instance)
            {
                Destroy(this);
                return;
            }
            // Runs only on the instance that survives the duplicate check.
            Init();
        }

        public void Init()
        {

        }

        public void Notify(string _body, string _title, long delay, int notificationID)
        {

            // The delay is multiplied by 1000 before it is passed on, so 60 becomes 60000. The ID
            // is what ClearNotification later uses to cancel it.
            AndroidLocalNotification.SendNotification(notificationID, delay * 1000, _title, _body);
        }

        public void Notify(string _body, string _title, long delay, Dictionary<string, string> _userInfo = null)
        {
            // This notification is sent without an ID, so ClearNotification has no ID to cancel it
            // by.
            AndroidLocalNotification.SendNotification(delay * 1000, _title, _body);
        }

        public void ToastNotify(string _body, int milliseconds = 1500)
        {
            // The toast is shown for 1500 milliseconds unless the caller gives another duration.
            AndroidLocalNotification.ToastNotification(_body, milliseconds);
        }

        public void ClearNotification(int notificationID)
        {
            AndroidLocalNotification.CancelNotification(notificationID);
        }

        void Start()
        {

        }

        void Update()
        {

        }
    }
}
