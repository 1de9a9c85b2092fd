/*
 * Configures the union dialog by enabling one of four detail widgets, chosen by displayType.
 * CHANGE_SKILL compares the second skill before and after, CONFIRM hides the warning labels whose
 * flag is false, and UNION_SKILL and COIN_SHORTAGE just show their widget. The before, after and
 * flag arguments matter only for the type that reads them.
 */
namespace Garberex.Scene.MitamaLab
{
    using UnityEngine;
    using Garberex.UI;
    using Garberex.Const;
    using Garberex.Textures;
    using Garberex.Connection.Model.Common;
    using Garberex.Helper;

    public class MitamaUnionDialog : CommonPopWindowBase
    {

        public UIButton buttonOK;
        public UIButton buttonCancel;
        #region DetailType1
        [SerializeField]
        private UIWidget detailType_1;
        [SerializeField]
        private UILabel beforeSkillName;
        [SerializeField]
        private UILabel afterSkillName;

        #endregion DetailType1

        /// <summary>
        /// Separate from buttonOK and buttonCancel, which CHANGE_SKILL hides.
        /// </summary>
        public UIButton type1_okButton;
        public UIButton type1_cancelButton;

        #region DetailType2
        [SerializeField]
        private UIWidget detailType_2;

        #endregion DetailType2

        [SerializeField]
        private UIWidget detailType_3;
        [SerializeField]
        private UILabel highRank;
        [SerializeField]
        private UILabel proficiency;

        [SerializeField]
        private UIWidget detailType_4;

        public ConstMitamaLab.UnionDialogType displayType;

        public void SetUnionDialogInfo(UserMitama before = null, UserMitama after = null, bool isHighRank = false, bool isProficiency = false)
        {
            // A displayType outside the four cases enables nothing.
            switch (displayType)
            {
                case ConstMitamaLab.UnionDialogType.CHANGE_SKILL:
                    NGUITools.SetActive(detailType_1.gameObject, true);
                    // The shared OK and Cancel buttons are hidden in this layout.
                    NGUITools.SetActive(buttonOK.gameObject, false);
                    NGUITools.SetActive(buttonCancel.gameObject, false);

                    // A null argument leaves its label untouched. A mitama with no skill2 shows
                    // the fallback text 無し instead of a name.
                    if (before != null)
                    {
                        if (before.skill2 != null)
                        {
                            beforeSkillName.text = before.skill2.name;
                        }
                        else
                        {
                            beforeSkillName.text = "無し";
                        }
                    }

                    if (after != null)
                    {
                        if (after.skill2 != null)
                        {
                            afterSkillName.text = after.skill2.name;
                        }
                        else
                        {
                            afterSkillName.text = "無し";
                        }
                    }

                    break;
                case ConstMitamaLab.UnionDialogType.UNION_SKILL:
                    NGUITools.SetActive(detailType_2.gameObject, true);
                    break;
                case ConstMitamaLab.UnionDialogType.CONFIRM:
                    NGUITools.SetActive(detailType_3.gameObject, true);

                    // The flags only hide labels: a true flag leaves highRank or proficiency in
                    // whatever active state it already has.
                    if (!isHighRank)
                    {
                        NGUITools.SetActive(highRank.gameObject, false);
                    }

                    if (!isProficiency)
                    {
                        NGUITools.SetActive(proficiency.gameObject, false);
                    }

                    break;
                case ConstMitamaLab.UnionDialogType.COIN_SHORTAGE:
                    NGUITools.SetActive(detailType_4.gameObject, true);
                    break;
            }
        }

        public void OnClickCloseButton()
        {
            onClose();
        }
    }
}
