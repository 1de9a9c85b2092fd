/*
 * Shows one selectable main character as a thumbnail cell. SetMainCharacterInfo stores the
 * character and works out from its status whether it is unlocked. It then starts an asset-bundle
 * load of the thumbnail and picks a mask sprite by character id, showing the mask only while the
 * character is locked. ScaleChange enlarges the cell to mark it as selected.
 */
using System.Collections;
using Garberex.Connection.Model;
using Garberex.Const;
using Garberex.UI;
using UnityEngine;
using Garberex.Utility.NotEditor;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.MitamaLab
{
    ///
    /// 設定のメインキャラクターの情報
    ///
    public class MainCharacterInfo : MonoBehaviour
    {
        [SerializeField]
        UITexture _characterThumb;

        [SerializeField]
        UISprite _charactorMask;

        [SerializeField]
        UIButton _selectButton;

        public UserCharacter userCharaInfo { get; set; }

        /// <summary>
        /// True when the character's status is anything other than 0, as decided by CheckIsUnlock.
        /// </summary>
        public bool isUnLock;

        public void SetMainCharacterInfo(UserCharacter charaData)
        {
            userCharaInfo = charaData;
            if (userCharaInfo != null)
            {
                isUnLock = CheckIsUnlock(userCharaInfo.status);
                string resName = string.Empty;
                // Chooses the name part of the mask sprite. Ids not listed, such as 3, fall back
                // to the default name.
                switch (userCharaInfo.character_id)
                {
                    case 1:
                        resName = "kotarou";
                        break;
                    case 2:
                        resName = "kohaku";
                        break;
                    case 5:
                        resName = "kaname";
                        break;
                    case 7:
                        resName = "kanon";
                        break;
                    case 9:
                        resName = "asumi";
                        break;
                    case 4:
                        resName = "touma";
                        break;
                    case 8:
                        resName = "ginga";
                        break;
                    case 6:
                        resName = "tsubasa";
                        break;
                    default:
                        resName = "kotarou";
                        break;
                }
                // The thumbnail asset name is "10" followed by the id padded to two digits: id 5
                // gives "1005" and id 12 gives "1012". The load starts whether or not the
                // character is unlocked.
                StartCoroutine(loadCharacterThumb(string.Format("10{0:D2}", userCharaInfo.character_id)));
                _charactorMask.spriteName = "character_thumbnail_hide_" + resName;
                // The mask is hidden for unlocked characters and shown for locked ones.
                if (isUnLock)
                {
                    NGUITools.SetActive(_charactorMask.gameObject, false);
                }
                else
                {
                    NGUITools.SetActive(_charactorMask.gameObject, true);
                }
            }
        }

        public void ScaleChange(bool isSelect)
        {
            if (isSelect)
            {
                // Selection scales x and y by 1.2 and leaves z at 1.
                this.transform.localScale = new Vector3(1.2f, 1.2f, 1);
            }
            else
            {
                this.transform.localScale = new Vector3(1, 1, 1);
            }
        }

        /// <summary>
        /// Returns false only when status is 0, and true for every other value.
        /// </summary>
        bool CheckIsUnlock(int status)
        {
            bool isLock = true;
            if (status == 0)
            {
                isLock = false;
            }
            return isLock;
        }
        /// <summary>
        /// キャラクターのThumbを読み込み
        /// </summary>
        IEnumerator loadCharacterThumb(string chara_id)
        {
            AssetBundleLoadAssetOperation charaIconRequest = AssetBundleManager.LoadAssetAsync(
                "charactor/lab_thumb.unity3d",
                chara_id,
                typeof(Texture2D));

            // When the load request is null, nothing happens and the thumbnail keeps its previous
            // texture.
            if (charaIconRequest != null)
            {
                // Waits for the load to finish before reading the texture. The asset is assigned
                // without checking it for null.
                yield return StartCoroutine(charaIconRequest);
                Texture2D asset = charaIconRequest.GetAsset<Texture2D>();
                _characterThumb.mainTexture = asset;
                _characterThumb.MakePixelPerfect();
            }
        }
    }
}
