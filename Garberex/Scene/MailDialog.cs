/*
 * Result popup for received mail, with a single-item panel, an all-received summary panel and an
 * error panel. SetDialogItemAll records whether any mail was left unreceived. When that flag is
 * set, CloseDialogWindow first swaps the result panels for the over-limit error. A later close
 * then hides the dialog and asks the home scene to refresh its mail list.
 */
using UnityEngine;

using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene
{
    public class MailDialog : MonoBehaviour
    {
        [SerializeField] GameObject oneObject;
        [SerializeField] GameObject allObject;
        [SerializeField] GameObject mailPop;
        [SerializeField] GameObject errorObject;

        private UIGrid myGrid;

        private Mail currentMail;

        private bool notReceivedMail;
        private string errorMessage;

        private void Start()
        {
        }

        public void SetDialogItemOne(Mail present)
        {
            currentMail = present;
            // A single receive clears the flag, so an earlier receive-all cannot leave an error
            // pending.
            notReceivedMail = false;
            oneObject.SetActive(true);
            var label = oneObject.GetComponentInChildren<UILabel>();
            label.text = string.Format("{0}を受け取りました！",present.item.name);
        }

        public void SetDialogItemAll(MailReceiveAll receiveAll)
        {
            currentMail = null;
            if (receiveAll.not_received.Length > 0)
            {
                // Any unreceived mail queues the over-limit message for the next close.
                notReceivedMail = true;
                errorMessage = "所持上限を超えたアイテムは受け取れませんでした";
            }
            else
            {
                notReceivedMail = false;
            }
            allObject.SetActive(true);


            // GameObject.Find returns only active objects, so allObject has to be activated first
            // for the label to be found.
            GameObject labelObj = GameObject.Find("ReceiveDetailLabel");
            UILabel o_label = labelObj.GetComponent<UILabel>();
            // The label is cleared, then one line is added for each positive count; e.g. 3
            // magatama and 2 items give two lines.
            o_label.text = string.Empty;
            // A total of zero or less shows the nothing-to-receive text instead.
            if (receiveAll.magatama + receiveAll.coin + receiveAll.mitama + receiveAll.item <= 0)
            {
                o_label.text += "受け取り可能アイテムなし";
            }
            else
            {
                if (receiveAll.magatama > 0)
                {
                    o_label.text += string.Format("勾玉：{0}個\n", receiveAll.magatama);
                }
                if (receiveAll.coin > 0)
                {
                    o_label.text += string.Format("コバン：{0}個\n", receiveAll.coin);
                }
                if (receiveAll.mitama > 0)
                {
                    o_label.text += string.Format("みたま：{0}個\n", receiveAll.mitama);
                }
                if (receiveAll.item > 0)
                {
                    o_label.text += string.Format("アイテム：{0}個\n", receiveAll.item);
                }
            }
        }

        /// <summary>
        /// 受け取るスペースが足りません
        /// </summary>
        public void SetErrorDialog(string _errorMessage)
        {
            errorObject.SetActive(true);
            var label = errorObject.GetComponentInChildren<UILabel>();
            label.text = _errorMessage;

        }


        public void CloseDialogWindow()
        {
            oneObject.SetActive(false);
            allObject.SetActive(false);

            if (notReceivedMail)
            {
                notReceivedMail = false;
                // Shows the error and clears the flag, so the next close hides the dialog.
                SetErrorDialog(errorMessage);
            }
            else
            {
                errorObject.SetActive(false);
                gameObject.SetActive(false);
                // The mail list is refreshed only on the close that hides the dialog.
                HomeScene.Instance.RefreshMailList();
            }
        }

        private void Update()
        {

        }

    }
}
