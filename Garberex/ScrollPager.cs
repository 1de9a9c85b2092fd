/*
 * Keeps an NGUI scroll view's page-indicator sprite in line with whichever grid child its
 * UICenterOnChild has centered. Start hooks the centering component's center and finish callbacks
 * and calls Reset to capture the grid's items. Both callbacks pass the centered object's name to
 * updatePageNavi, which finds its index and places the indicator.
 */
using UnityEngine;
using System.Linq;
using System;

public class ScrollPager : MonoBehaviour {

	public UIScrollView scrollView;
	public float scrollSpeed = 70.0f;
	public float startPos = -333.0f;
	public float naviMargin = 95.0f;

	public UISprite pageNavi;

	private UICenterOnChild mCenter;	
	string mCurrentItemName;	
	UIWidget[] mScrollObjs;
	int mCuurentItemIdx;
	GameObject _centerGameObject;    
	public delegate void ScrollPagerGridCenterDelegate( GameObject value );

	ScrollPagerGridCenterDelegate CallScrollPagerGridCenter;

    /// <summary>
    /// SetScrollPagerGridCenterCallbackEvent
    /// </summary>
    /// <param name="callback"></param>
    public void SetScrollPagerGridCenterCallbackEvent( ScrollPagerGridCenterDelegate callback )
    {
        // Holds a single callback, so each call replaces the previous one.
        CallScrollPagerGridCenter = callback;
    }

	public int CurrentItemIdx {
		get {
			return mCuurentItemIdx;
		}
	}

	public GameObject CenterGameObject{
		get { 
			return _centerGameObject;
		}
		set {
			_centerGameObject = value;
		}
    }

    public void OnGridCenter( GameObject obj ) {
        updatePageNavi( obj.name );

        if (CallScrollPagerGridCenter != null ) {
            // Sends the stored center object, which updatePageNavi refreshes from the centering
            // component only when the name changed.
            CallScrollPagerGridCenter( _centerGameObject );
        }
    }

    public void OnGridMoveFinished()
    {
        updatePageNavi(mCenter.centeredObject.name);
    }
	
	private void updatePageNavi( string name ) {
        // Repeated center and finish events for the same item are skipped, so the indicator moves
        // once per page change.
        if ( name != mCurrentItemName ) {
            _centerGameObject   = mCenter.centeredObject;
            mCurrentItemName    = name;

            Debug.Log( name );

            // 현재 페이지 인덱스  
            foreach ( var a in mScrollObjs.Select( ( val, idx ) => new { val, idx } ) ) {
                if ( a.val.name.Equals( name ) ) {
                    mCuurentItemIdx = a.idx;
                }
            }
 
            Vector3 pos         = new Vector3( 0.0f, pageNavi.transform.localPosition.y, 0.0f );
                    // For example, index 2 with the defaults gives -333 + 2 * 95 = -143.
                    pos.x       = startPos + mCuurentItemIdx * naviMargin;
                    pageNavi.transform.localPosition = pos;
		}

	}

	public void OnClick() {
		GameObject act = UIButton.current.gameObject;

		// Other button names are ignored.
		switch (act.name) {
		case "LeftButton":
			scrollView.Scroll (-scrollSpeed);
			break;
		case "RightButton":
			scrollView.Scroll (scrollSpeed);
			break;
		}
	}

    void Start() {
        // UIGrid component    
        UIGrid grid         = scrollView.GetComponentInChildren<UIGrid>();
                            
        // UICenterOnChild component 
        mCenter = grid.GetComponent<UICenterOnChild>();

        // call center chile function      
        mCenter.onFinished = OnGridMoveFinished;
        mCenter.onCenter = OnGridCenter;
		
        // reset         
        Reset();
    }
	
	void Update() {		
	}

	public void SetCenterObject( Transform target ) {
		// Before Start has run mCenter is still null, so the request is dropped.
		if( mCenter != null ) {
            mCenter.CenterOn(target);
        }
	}

	public void Reset() {
		UIGrid grid					= scrollView.GetComponentInChildren<UIGrid>();		
		// Nested widgets are excluded, so indices count only the grid's direct children.
		mScrollObjs					= grid.GetComponentsInChildren<UIWidget>().Where( obj => obj.transform.parent == grid.transform ).ToArray();
		// An empty name makes the next center event reposition the indicator.
		mCurrentItemName			= String.Empty;
		mCuurentItemIdx				= 0;		
	}	
}
