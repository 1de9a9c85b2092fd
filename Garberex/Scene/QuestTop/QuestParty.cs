/*
 * Builds the party-selection panel. It preloads member mitama icons, adds a stage view, creates
 * one PartyViewCtrl per valid party under a paged scroll grid, and wires the commit button.
 * validPartys is filled in the same order the views are added, and the pager's current index picks
 * from it. Committing stores the chosen party in QuestData.SelectParty and then runs the OnFinish
 * delegates. The panel fades in from transparent at the end.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Garberex.Connection.Model.Common;
using Garberex.Const;

namespace Garberex.Scene.QuestTop
{
	using System.Collections.Generic;
	[RequireComponent(typeof(UIPanel))]
	public class QuestParty : MonoBehaviour
	{
		[SerializeField]
		private UILabel _TitleLabel;
		[SerializeField]
		private ScrollPager _ScrollPager;
		[SerializeField]
		private UIGrid _PartyViewContainer;
		[SerializeField]
		private GameObject _PartyViewPrefab;
		[SerializeField]
		private GameObject _StageViewContainer;
		[SerializeField]
		private Vector3 _StageViewPosition;
		[SerializeField]
		private GameObject _StageViewPrefab;
		[SerializeField]
		private UIButton _CommitButton;
		private UIPanel _cache_panel;
		/// <summary>
		/// Parallel to the created party views; it holds only parties that passed the validity
		/// check.
		/// </summary>
		private List<Party> validPartys;
		public List<EventDelegate> OnFinish = new List<EventDelegate>();
		public UIPanel CachePanel{get{return _cache_panel ?? (_cache_panel = GetComponent<UIPanel>());}}
		public QuestTopScene.QuestParam QuestData{ get; private set; }
		public Garberex.Connection.Model.Common.QuestStage CurrentStageData{get;private set;}
		public IEnumerator Initialize(QuestTopScene.QuestParam questData, Garberex.Assets.MitamaIconCache loader)
		{
			validPartys = new List<Party>();
			CachePanel.alpha = 0f;
			if(loader){
				var mitama_ids = new System.Collections.Generic.List<UserMitama>();
				foreach(var party_data in questData.QuestPartyData.parties){
					if(party_data == null){continue;}
					foreach(var member_data in party_data.members){
						mitama_ids.Add(member_data.mitama);
					}
				}
				yield return loader.Load(mitama_ids.ToArray ());
			}
			GameObject prefab = NGUITools.AddChild(_StageViewContainer ?? this.gameObject, _StageViewPrefab);
			if (prefab) {
				StageViewCtrl target = prefab.GetComponent<StageViewCtrl> ();
				if (null != target) {
					// The stage view is moved to the inspector-set position before it is
					// initialised with the current quest.
					target.CacheTransform.localPosition = _StageViewPosition;
					target.OnInitialize (questData.CurrentQuest);
				}
			}
			CurrentStageData = questData.CurrentStage;
			if(_TitleLabel)
			{
				_TitleLabel.text = CurrentStageData.name;
			}
			QuestData = questData;
			if(_PartyViewContainer && _PartyViewPrefab){
				foreach(var party_data in QuestData.QuestPartyData.parties)
				{
					// Null or invalid parties get no view and no entry in validPartys.
					if(party_data == null || !party_data.isValid){continue;}
					var target = NGUITools.AddChild(_PartyViewContainer.gameObject, _PartyViewPrefab);
					if(null == target){continue;}
					var party_view = target.GetComponent<PartyViewCtrl>();
					if(null == party_view){continue;}
					// Pads the id to five digits, e.g. id 42 gives "PartyView_00042", so
					// alphabetical order matches numeric order for ids below 100000.
					party_view.name = "PartyView_" + party_data.id.ToString("D5");
					// Every party card shows the helper already chosen in QuestData.SelectHelper.
					party_view.OnInitialize(party_data, loader, QuestData.SelectHelper);
					validPartys.Add(party_data);
				}
				_PartyViewContainer.Reposition();
				// The pager is reset only after all cards are added and laid out.
				_ScrollPager.Reset();
			}
			if(_CommitButton){
				EventDelegate.Add(_CommitButton.onClick, () => {
					// The bounds check skips a pager index that has no matching party, such as any
					// index when the list is empty.
					if(_ScrollPager.CurrentItemIdx < validPartys.Count){
						var party = validPartys[_ScrollPager.CurrentItemIdx];
						if(party != null && party.isValid){
							// SelectParty is set before the delegates run so they can read the
							// chosen party.
							QuestData.SelectParty = party;
							EventDelegate.Execute(OnFinish);
						}
					}
				});
			}
			// Fades the panel from 0 to 1 over 0.4 seconds, as the helper panel does.
			DOTween.To(() => {return 0f;}, a => {CachePanel.alpha = a;}, 1f, 0.4f).SetEase(Ease.OutCirc);
			yield return null;
		}
	}
}
