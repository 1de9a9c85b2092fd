/*
 * Shows a web page inside a popup whose visible area is defined in a 1080×1920 layout. On enable
 * it converts the layout's edge offsets into screen-pixel margins and defers creating the web view
 * until the show tween completes. The close and destroy paths remove the web view component and
 * then close the popup. Reload and back run script in the page only once the view exists.
 */
using UnityEngine;
using System;
using Garberex.Utility;
using Garberex.Utility.Delegate;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.UI {
    public class WebViewPopWindow : CommonPopWindowBase
    {
        /// <summary>
        /// Must be set before the show tween completes, because OpenWebView loads it then.
        /// </summary>
        public string openUrl { get; set; }
        private float viewLeft = 0f;
        private float viewRight = 0f;
        private WebViewObject webView = null;
        /// <summary>
        /// The design resolution that the offsets below are measured in.
        /// </summary>
        private float baseWidth = 1080f;
        private float baseHeight = 1920f;
        /// <summary>
        /// The top and bottom offsets are in design pixels, while left and right are 0, so
        /// horizontal margins come only from the centring term.
        /// </summary>
        private float viewTop = 310f;
        private float viewBottom = 450f;
        private int trim_X_left = 0;
        private int trim_X_right = 0;
        private int rev_Y_top = 0;
        private int rev_Y_bottom = 0;
    
        void OnEnable()
        {
            // Margins are recomputed on each enable, so they follow the current screen size.
            CalculationWindowSize( viewLeft, viewRight, viewTop, viewBottom );
            // The web view is created only when this callback fires, after the popup has finished
            // its show tween.
            onShowTweenCompleteCallback = OpenWebView;

            
        }

        /// <summary>
        /// Scales the design to the screen's aspect ratio, multiplies each offset by the scale, and
        /// adds half the size difference as a centring shift. For example, a 2160×3840 screen has
        /// the same ratio as the design, so the scale is 2: top becomes 620, bottom 900, and left
        /// and right stay 0.
        /// </summary>
        public void CalculationWindowSize( float c_left, float c_right, float c_top, float c_bottom )
        {
            float moWidth = UnityEngine.Screen.width;
            float moHeight = UnityEngine.Screen.height;
            float moRatio = moWidth / moHeight;
            float moRatioInv = moHeight / moWidth;
            float fixRatio = baseWidth / baseHeight;
            float fixRatioInv = baseHeight / baseWidth;
            float changeRatio = moRatio / fixRatio;
            float changeRatioInv = moRatioInv / fixRatioInv;
            float reWidth = 0;
            if( checkRatio( fixRatio, moRatio ) )
            {
                reWidth = moWidth * changeRatio;
            }
            else
            {
                reWidth = moWidth;
            }
            float reHeight = 0;
            if( checkRatio( fixRatioInv, moRatioInv ) )
            {
                reHeight = moHeight * changeRatioInv;
            }
            else
            {
                reHeight = moHeight;
            }
            float view_left = 0;
            float view_right = 0;
            float view_top = 0;
            float view_bottom = 0;
            //width y
            if( moWidth >= reWidth )
            {
                //通常
                view_left = reWidth / baseWidth * c_left + ( moWidth - reWidth ) / 2;
                view_right = reWidth / baseWidth * c_right + ( moWidth - reWidth ) / 2;
            }
            else
            {
                //逆
                view_left = reWidth / baseWidth * c_left + ( reWidth - moWidth ) / 2;
                view_right = reWidth / baseWidth * c_right + ( reWidth - moWidth ) / 2;
            }
            //Height X
            if( moHeight >= reWidth )
            {
                //通常
                view_top= reHeight / baseHeight * c_top + ( moHeight - reHeight ) / 2;
                view_bottom = reHeight / baseHeight * c_bottom + ( moHeight - reHeight ) / 2;
            }
            else
            {
                //逆
                view_top = reHeight / baseHeight * c_top + (  reHeight - moHeight ) / 2;
                view_bottom = reHeight / baseHeight * c_bottom + ( reHeight - moHeight ) / 2;
            }
            this.trim_X_left = (int)view_left;
            this.trim_X_right = (int)view_right;
            this.rev_Y_top = (int)view_top;
            this.rev_Y_bottom = (int)view_bottom;
            NotEditor.Debug.Log( string.Format( "mobile w:{0} h:{1}", UnityEngine.Screen.width, UnityEngine.Screen.height ) );
            NotEditor.Debug.Log( string.Format( "reWidth:{0} reHeight:{1} trim_X_left:{2} rev_Y_top:{3} rev_Y_bottom:{4}", reWidth, reHeight, this.trim_X_left, this.rev_Y_top, this.rev_Y_bottom ) );
        }

        /// <summary>
        /// Returns true when a is not greater than b. Only the unrounded values decide the result;
        /// the rounded copies are just logged.
        /// </summary>
        private bool checkRatio( float a, float b )
        {
            float a1 = (float)Mathf.Round( a * 100f ) / 100f;
            float b1 = (float)Mathf.Round( b * 100f ) / 100f;
            NotEditor.Debug.Log( "a1 => " + a1 + " b1 => " + b1 );
            if( a > b )
            {
                return false;
            }
            else {
                return true;
            }
        }
        private void OpenWebView()
        {
            // A new GameObject is made each time the show tween completes, and the popup's
            // transform is set as its parent.
            webView = new GameObject( "WebViewObject" ).AddComponent<WebViewObject>();
            webView.transform.parent = this.transform;
            webView.Init( ( msg ) => { NotEditor.Debug.Log( string.Format( "CallFromJS[{0}]", msg ) ); }, false );
            // The margins from CalculationWindowSize are passed in left, top, right, bottom order.
            webView.SetMargins( trim_X_left, rev_Y_top, trim_X_right, rev_Y_bottom );
            webView.SetVisibility( true );
            NotEditor.Debug.Log( "open URL => " + openUrl);
            // リンク先は任意
            webView.LoadURL(openUrl);
        }

        public void OnClickCloseButton()
        {
            NotEditor.Debug.Log( "WebViewObject Destroy: " + this );
            global::UnityEngine.Object.Destroy( webView );
            base.onClose();
        }

        public void OnReload() {
            NotEditor.Debug.Log( "OnReload: " + webView );
            // The view exists only after the show tween has completed, so an earlier call does
            // nothing.
            if( webView != null )
            {
               // Reloads the current page through script inside the page.
               webView.EvaluateJS( "location.reload(true);" );
            }
            return;
        }

        public void OnBack() {
            NotEditor.Debug.Log( "OnBack: " + webView );
            if( webView != null )
            {
              // Goes back one entry in the page's own history.
              webView.EvaluateJS( "history.back();" );
            }
            return;
        }

        public void CallOnDestroy()
        {
            NotEditor.Debug.Log( "CallOnDestroy" );
            global::UnityEngine.Object.Destroy( webView );
            base.onClose();
        }
    }
}
