/*
 * Holds the current sort key and direction for a mitama grid and turns them into an NGUI UIGrid
 * custom comparison. Awake seeds both from the inspector defaults. setSortType and setOrderBy
 * change them and by default call Reposition. Reposition picks a comparer from
 * func_table_userMitama according to matType and labType, wraps it for the chosen direction and
 * lays the grid out again. GetSortTypeToSpriteName maps each key to its button sprite and is also
 * called by NewMitamaItemSotrSelectDialog.
 */
using System.Collections.Generic;
using Garberex.Const;
using UnityEngine;

namespace Garberex.Scene.MitamaLab.Sort
{
	/// <summary>
	/// ソートを補助.
	/// </summary>
	public class NewMitamaItemGridSort : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// ソートタイプ.
		/// </summary>
		public enum SortType
		{
			Acquire,	//入手順
			Rank,
			Level,
			AttributeSin,
			AttributeGi,
			AttributeTai,
			StatusHP,
			StatusATK,
			StatusDEF,
			StatusAGI,
			Proficiency,
			BookNo,
			/// <summary>
			/// IsDiscovery has no comparer in the table and no sprite name, so choosing it leaves
			/// the grid unsorted and yields an empty sprite name.
			/// </summary>
			IsDiscovery,
		}
		
		/// <summary>
		/// ソート方向.
		/// </summary>
		public enum OrderBy
		{
			/// <summary>
			/// Upper passes items to the comparer in their given order, which sorts ascending;
			/// Lower swaps them.
			/// </summary>
			Upper,  //昇順
			Lower,  //降順
		}
		
		#region inspector
		
		/// <summary>
		/// ソートに使用するグリッド
		/// </summary>
		[SerializeField]
		private UIGrid _mitamaGrid;
		[SerializeField]
		private UIGrid _unionGrid;
		[SerializeField]
		private UIGrid _evolGrid;
		
		/// <summary>
		/// ならびかえ時にTween移動を利用するか否か。
		/// </summary>
		[SerializeField]
		private bool	_SmoothTween = true;
		
		/// <summary>
		/// ソートタイプ(デフォルト)
		/// </summary>
		[SerializeField]
		private SortType	_DefaultSort;
		
		/// <summary>
		/// 並び順(デフォルト)
		/// </summary>
		[SerializeField]
		private OrderBy	_DefaultOrder;

		/// <summary>
		/// Read on every Reposition call together with matType, so changing either takes effect at
		/// the next reposition.
		/// </summary>
		public Const.ConstMitamaLab.LabFunctionType labType;
		public Const.ConstMitamaLab.MaterialType matType;
		#endregion
		
		#region propetries

		/// <summary>
		/// 現在の並び順.
		/// </summary>
		public OrderBy CurrentOrderby { get; private set; }

		/// <summary>
		/// 現在のソートタイプ.
		/// </summary>
		public SortType CurrentSortType { get; private set; }

		/// <summary>
		/// 現在のソートタイプに合わせた画像名.
		/// </summary>
		public string CurrentSortTypeSpriteName
		{
			get { return GetSortTypeToSpriteName(CurrentSortType); }
		}
		
		#endregion
		
		#region privates
//######################################## Sort Function Start
		/// <summary>
		/// ユーザーが所持するミタマのソートファンクションテーブル
		/// </summary>
		private Dictionary<SortType, System.Func<NewMemberInfo,NewMemberInfo,int>> func_table_userMitama = new Dictionary<SortType, System.Func<NewMemberInfo,NewMemberInfo,int>>
		{
			{ SortType.Acquire,        (arg1, arg2)=>{ return (int)(arg1.mitamaInfo.CreatedAt() - arg2.mitamaInfo.CreatedAt()).TotalSeconds; } },
			{ SortType.Rank,           (arg1, arg2)=>{ return arg1.mitamaInfo.mitama.RankToInt() - arg2.mitamaInfo.mitama.RankToInt(); } },
			{ SortType.Level,          (arg1, arg2)=>{ return arg1.mitamaInfo.level - arg2.mitamaInfo.level; } },
			{ SortType.AttributeSin,   (arg1, arg2)=>{ return (arg1.mitamaInfo.mitama.attr == ConstCommon.AttrType.Sin ? 0 : (int)arg1.mitamaInfo.mitama.attr) - (arg2.mitamaInfo.mitama.attr == ConstCommon.AttrType.Sin ? 0 : (int)arg2.mitamaInfo.mitama.attr); } },
			{ SortType.AttributeGi,    (arg1, arg2)=>{ return (arg1.mitamaInfo.mitama.attr == ConstCommon.AttrType.Gi  ? 0 : (int)arg1.mitamaInfo.mitama.attr) - (arg2.mitamaInfo.mitama.attr == ConstCommon.AttrType.Gi  ? 0 : (int)arg2.mitamaInfo.mitama.attr); } },
			{ SortType.AttributeTai,   (arg1, arg2)=>{ return (arg1.mitamaInfo.mitama.attr == ConstCommon.AttrType.Tai ? 0 : (int)arg1.mitamaInfo.mitama.attr) - (arg2.mitamaInfo.mitama.attr == ConstCommon.AttrType.Tai ? 0 : (int)arg2.mitamaInfo.mitama.attr); } },
			{ SortType.StatusHP,       (arg1, arg2)=>{ return arg1.mitamaInfo.status.hp - arg2.mitamaInfo.status.hp; } },
			{ SortType.StatusATK,      (arg1, arg2)=>{ return arg1.mitamaInfo.status.attack - arg2.mitamaInfo.status.attack; } },
			{ SortType.StatusDEF,      (arg1, arg2)=>{ return arg1.mitamaInfo.status.defense - arg2.mitamaInfo.status.defense; } },
			{ SortType.StatusAGI,      (arg1, arg2)=>{ return arg1.mitamaInfo.status.speed - arg2.mitamaInfo.status.speed; } },
			{ SortType.Proficiency,    (arg1, arg2)=>{ return arg1.mitamaInfo.proficiency - arg2.mitamaInfo.proficiency; } },
			{ SortType.BookNo,         (arg1, arg2)=>{ return arg1.mitamaInfo.mitama.book_number - arg2.mitamaInfo.mitama.book_number; } },
		};
//######################################## Sort Function End

		#endregion

		private void Awake()
		{
			// Runs before any setter, so a first setSortType or setOrderBy call with the default
			// value changes nothing unless force is true.
			this.CurrentOrderby = this._DefaultOrder;
			this.CurrentSortType = this._DefaultSort;
		}
		
		#region public methods
		
		/// <summary>
		/// 並び順を設定する.
		/// </summary>
		/// <param name="orderBy">New order by.</param>
		/// <param name="autoReposition">ソート用のファンクション設定時に再配置するか否か.</param>
		public void setOrderBy(OrderBy orderBy, bool autoReposition = true, bool force = false)
		{
			// force makes an unchanged value still trigger a reposition; with autoReposition false
			// only the stored value changes, and the grid waits for an explicit Reposition call.
			if(force==true || this.CurrentOrderby!=orderBy)
			{
				this.CurrentOrderby = orderBy;
				
				if(autoReposition==true)
				{
					// Uses the inspector's _SmoothTween, not Reposition's default of false.
					this.Reposition(this._SmoothTween);
				}
			}
		}

		/// <summary>
		/// ソートの種類を設定する.
		/// </summary>
		/// <param name="sortType">New sort type.</param>
		/// <param name="autoReposition">ソート用のファンクション設定時に再配置するか否か.</param>
		public void setSortType(SortType sortType, bool autoReposition = true, bool force = false)
		{
			if(force==true || this.CurrentSortType!=sortType)
			{
				this.CurrentSortType = sortType;
				if(autoReposition==true)
				{
					this.Reposition(this._SmoothTween);
				}
			}
		}

		/// <summary>
		/// 配置.
		/// </summary>
		public void Reposition(bool smoothTween = false)
		{
			// Stays null for BOOK, for other labType values and for keys missing from the table; a
			// null comparer turns sorting off below.
			System.Func<NewMemberInfo,NewMemberInfo,int> sortFunc = null;
			switch(matType)
			{
				case Const.ConstMitamaLab.MaterialType.MITAMA:
					// Without a grid nothing changes, not even the animation settings.
					if(null == this._mitamaGrid)
					{
						return;
					}
					switch(labType)
					{
						case ConstMitamaLab.LabFunctionType.PARTY:
						case ConstMitamaLab.LabFunctionType.UNION:
						case ConstMitamaLab.LabFunctionType.EVOL:
						case ConstMitamaLab.LabFunctionType.LIST:
							// The table has keys Acquire through BookNo. Each comparer returns the
							// difference of one field: Acquire compares creation times in whole
							// seconds. Each attribute key scores the chosen attribute 0 and any
							// other attribute its enum value, which puts the chosen one at one
							// end.
							if( null != func_table_userMitama && func_table_userMitama.ContainsKey(this.CurrentSortType) )
							{
								sortFunc = func_table_userMitama[this.CurrentSortType];
							}
							break;
						case ConstMitamaLab.LabFunctionType.BOOK:
							break;
					}
					// With no custom comparer and sorting None, the grid lays out its children
					// without reordering them.
					if( null==sortFunc )
					{
						this._mitamaGrid.onCustomSort = null;
						this._mitamaGrid.sorting = UIGrid.Sorting.None;
						this._mitamaGrid.animateSmoothly = false;
					}
					else
					{
						switch(this.CurrentOrderby)
						{
							case OrderBy.Upper:
								// NGUI calls this with two child Transforms; each is expected to
								// carry a NewMemberInfo component, which the comparer reads.
								this._mitamaGrid.onCustomSort = (_x, _y) =>
								{
									NewMemberInfo arg1 = _x.GetComponent<NewMemberInfo>();
									NewMemberInfo arg2 = _y.GetComponent<NewMemberInfo>();
									return sortFunc( arg1, arg2 );
								};
								this._mitamaGrid.sorting = UIGrid.Sorting.Custom;
								this._mitamaGrid.animateSmoothly = smoothTween;
								break;
							case OrderBy.Lower:
								// Swapping the arguments reverses the order. For levels 10 and 20,
								// Upper returns -10 and places 10 first; Lower returns 10 and
								// places 20 first.
								this._mitamaGrid.onCustomSort = (_x, _y) =>
								{
                                    NewMemberInfo arg1 = _x.GetComponent<NewMemberInfo>();
                                    NewMemberInfo arg2 = _y.GetComponent<NewMemberInfo>();
                                    return sortFunc( arg2, arg1 );
								};
								this._mitamaGrid.sorting = UIGrid.Sorting.Custom;
								this._mitamaGrid.animateSmoothly = smoothTween;
								break;
							default:
								this._mitamaGrid.onCustomSort = null;
								this._mitamaGrid.sorting = UIGrid.Sorting.None;
								this._mitamaGrid.animateSmoothly = false;
								break;
						}
					}
					// Applies the settings just written; it runs in every MITAMA case, including
					// the unsorted one.
					this._mitamaGrid.Reposition();
					break;
				// Every branch for the UNION and EVOL material types is empty, so Reposition
				// leaves all grids untouched for them.
				case Const.ConstMitamaLab.MaterialType.UNION:
				case Const.ConstMitamaLab.MaterialType.EVOL:
					switch(labType)
					{
						case ConstMitamaLab.LabFunctionType.PARTY:
						case ConstMitamaLab.LabFunctionType.UNION:
						case ConstMitamaLab.LabFunctionType.EVOL:
						case ConstMitamaLab.LabFunctionType.LIST:
							break;
						case ConstMitamaLab.LabFunctionType.BOOK:
							break;
					}
					break;
				default:
					break;
			}
		}

		//渡されたソート項目のスプライト名を返してくれるメソッド
		public static string GetSortTypeToSpriteName(SortType sortType)
		{
			// IsDiscovery and any other key without a case fall through to string.Empty.
			switch(sortType)
			{
			case SortType.Acquire:
				return "button_nyuushu";
			case SortType.Rank:
				return "button_rank";
			case SortType.Level:
				return "button_lv";
			case SortType.AttributeSin:
				return "button_attribute_kokoro";
			case SortType.AttributeGi:
				return "button_attribute_waza";
			case SortType.AttributeTai:
				return "button_attribute_tai";
			case SortType.StatusHP:
				return "button_life";
			case SortType.StatusATK:
				return "button_attack";
			case SortType.StatusDEF:
				return "button_def";
			case SortType.StatusAGI:
				return "button_speed";
			case SortType.Proficiency:
				return "button_skillevel";
			case SortType.BookNo:
				return "button_no";
			default:
				break;
			}
			return string.Empty;
		}
		#endregion
	}
}
