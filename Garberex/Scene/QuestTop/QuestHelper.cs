/*
 * Builds the helper-selection panel for the current quest stage. Initialize first preloads each
 * listed helper leader's mitama icon into the parent's cache, because HelperViewCtrl reads icons
 * synchronously. It then creates one helper view per user. Selecting a view opens a
 * FriendConfirmDialog; confirming closes it and raises OnFinish with that helper, and cancelling
 * only closes it. The panel starts transparent and fades in at the end.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.QuestTop
{
	[RequireComponent(typeof(UIPanel))]
	public class QuestHelper : MonoBehaviour
	{
		[SerializeField]
		private UILabel _TitleLabel;
		[SerializeField]
		private UIGrid _HelperViewContainer;
		[SerializeField]
		private GameObject _HelperViewPrefab;
		[SerializeField]
		private GameObject _ComfirmDialogPrefab;
		private UIPanel _cache_panel;
		/// <summary>
		/// An empty default so OnFinish can be raised without subscribers.
		/// </summary>
		public System.Action<Garberex.Connection.Model.Common.Friend> OnFinish = (a) => {};
		public UIPanel CachePanel{get{return _cache_panel ?? (_cache_panel = GetComponent<UIPanel>());}}
		public QuestTopScene.QuestParam QuestData{ get; private set; }
		public Garberex.Connection.Model.Common.QuestStage CurrentStageData{get;private set;}
		public IEnumerator Initialize(QuestTopScene parent, QuestTopScene.QuestParam questData)
		{
			CachePanel.alpha = 0f;
			if(parent && parent.CacheMitamaIcon){
				var mitama_ids = new System.Collections.Generic.List<Garberex.Connection.Model.Common.UserMitama>();
				foreach(var helper_data in questData.QuestHelperData.users)
				{
					// Entries without a leader mitama are left out of the preload.
					if(helper_data == null || helper_data.leader == null || helper_data.leader.mitama == null){continue;}
					mitama_ids.Add(helper_data.leader.mitama);
				}
				yield return parent.CacheMitamaIcon.Load(mitama_ids.ToArray());
			}
			CurrentStageData = questData.CurrentStage;
			if(_TitleLabel){
				_TitleLabel.text = CurrentStageData.name;
			}
			QuestData = questData;
			if(_HelperViewContainer && _HelperViewPrefab){
				foreach(var helper_data in QuestData.QuestHelperData.users)
				{
					var target = NGUITools.AddChild(_HelperViewContainer.gameObject, _HelperViewPrefab);
					if(null == target){continue;}
					var friend_view = target.GetComponent<HelperViewCtrl>();
					if(null == friend_view){continue;}
					friend_view.OnInitialize(helper_data,parent.CacheMitamaIcon);
					friend_view.OnSelect += helperData => {
						if(_ComfirmDialogPrefab){
							// The dialog is parented to this panel, and a new one is created on
							// each selection.
							var dialog_object = NGUITools.AddChild(this.gameObject, _ComfirmDialogPrefab);
							if(null == dialog_object){return;}
							var dialog = dialog_object.GetComponent<FriendConfirmDialog>();
							if(null == dialog){return;}
							// The dialog closes on either answer; only a confirmation passes the
							// helper on to OnFinish.
							dialog.OnSelect += result => {
								dialog.Close();
								if(result){
									OnFinish(helperData);
								}
							};
							dialog.Open(helperData);
						}
					};
				}
				_HelperViewContainer.Reposition();
			}
			// The getter always returns 0, so the fade runs from transparent to opaque over 0.4
			// seconds.
			DOTween.To(() => {return 0f;}, a => {CachePanel.alpha = a;}, 1f, 0.4f).SetEase(Ease.OutCirc);
			yield return null;
		}
	}
}
