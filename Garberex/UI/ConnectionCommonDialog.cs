/*
 * A connection dialog with two layouts: type 1 shows the first detail widget, type 2 shows the
 * error message in the second, and any other type changes nothing. Closing goes through the base
 * pop-window animation.
 */
using UnityEngine;

namespace Garberex.UI
{
    public class ConnectionCommonDialog : CommonPopWindowBase
    {
        /// <summary>
        /// The values match the cases in SetConnectionDialog: YESNO selects layout 1, OK layout 2.
        /// </summary>
        public static class ButtonType
        {
            public const int YESNO = 1;
            public const int OK = 2;
        }

        // ダイアログのタイプ
        [SerializeField]
        private UIWidget _detailType_1;
        [SerializeField]
        private UIWidget _detailType_2;

        [SerializeField]
        private UILabel _errorMsg;
        [SerializeField]
        private UILabel _description;

	    public  UIButton yesButton;
	    public  UIButton noButton;
	    public  UIButton okButton;

        public void SetConnectionDialog(int dialogType, string message = "", int errorCode = 0)
        {
            switch (dialogType)
            {
                case 1:
                    NGUITools.SetActive(_detailType_1.gameObject, true);
                    break;
                case 2:
                    _errorMsg.text = message;
                    NGUITools.SetActive(_detailType_2.gameObject, true);
                    // Error code 80 also hides the description label; the other layout is left as
                    // it was.
                    if (errorCode == 80)
                    {
                        NGUITools.SetActive(_description.gameObject, false);
                    }
                    break;
                default:
                    { }
                    break;
            }
        }

        public void OnClickBackButton()
        {
            onClose();
        }

    }
}
