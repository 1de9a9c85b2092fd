/*
 * Runs shop purchases end to end: coin buys, magatama buys through the test billing store, the cap
 * on how many a buy may take, the yen limit gate, and a receipt resent from home after the server
 * rejected it. The tests check request bodies, user data and labels. ShopHomeLayout hooks
 * SceneManager.sceneLoaded and, on each load, adds to the shop or home root the panels, labels and
 * buttons their code finds by name. Panels start inactive, so GameObject.Find sees one only once
 * the scene shows it. Open boots, logs in, fetches home data and loads a scene, returning its root
 * once ready.
 */
using System;
using System.Linq;
using System.Reflection;
using Garberex.Scene;
using Garberex.Scene.MitamaLab;
using Garberex.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Garberex.Tests
{
    /// <summary>
    /// Stands in for the scene files of the shop and home while a test runs: the parts their code finds by name
    /// (panels, header labels, item buttons, the keepers' textures), added to each scene root before its Start.
    /// </summary>
    public abstract class ShopHomeLayout : IDisposable
    {
        /// <summary>
        /// Each test instance hooks scene loading once and Dispose removes it; Loaded is static, so
        /// the removal matches the handler that was added.
        /// </summary>
        protected ShopHomeLayout() { SceneManager.sceneLoaded += Loaded; }
        public void Dispose() { SceneManager.sceneLoaded -= Loaded; }

        /// <summary>
        /// Runs on every scene load and lays out whichever of the two roots it finds, ahead of
        /// their Start.
        /// </summary>
        static void Loaded(UnityEngine.SceneManagement.Scene s, LoadSceneMode m)
        {
            var shop = UnityEngine.Object.FindObjectOfType<ShopScene>();
            if (shop != null) ShopLayout(shop);
            var home = UnityEngine.Object.FindObjectOfType<HomeScene>();
            if (home != null) HomeLayout(home);
        }

        static void ShopLayout(ShopScene shop)
        {
            // Two texture slots, both holding null.
            Field(shop, "charaTexture", new Texture2D[2]);
            Field<GameObject>(shop, "shopCommonItemPrefab").transform.Find("BuyButton").GetComponent<UIButton>();
            Field<GameObject>(shop, "shopPaymentItemPrefab").transform.Find("BuyButton").GetComponent<UIButton>();
            // Each panel gets a close button and a message label and is then deactivated, so tests
            // find a panel only after the shop code shows it.
            foreach (string name in new[] { "BuyErrorPanel", "BuyConfirmPanel", "BuyResultPanel", "MagatamaShopPanel", "BuyMagatamaConfirmPanel", "BuyMagatamaResultPanel" })
            {
                var panel = Child(shop.transform, name, typeof(UIPanel));
                Child(panel.transform, "CloseButton", typeof(UIButton));
                Child(panel.transform, "InventoryMessage", typeof(UILabel));
                panel.SetActive(false);
            }
            Header(shop);
        }

        static void HomeLayout(HomeScene home)
        {
            Header(home);
            foreach (string button in new[] { "MailButton", "DifficultButton" })
                Child(Child(Child(home.transform, button).transform, "icon", typeof(UISprite)).transform, "num", typeof(UILabel));
            Child(home.transform, "MailPanel", typeof(UIPanel)).SetActive(false);
            // Mail entries are added under this Grid.
            Child(Child(home.transform, "MailScrollView", typeof(UIPanel), typeof(UIScrollView)).transform, "Grid", typeof(UIGrid));
            var dialog = PlayerLoop.CreateSceneObject("MailDialogPanel", typeof(UIPanel), typeof(MailDialog));
            dialog.transform.parent = home.transform;
            // MailDialog's allObject field must already hold a GameObject here; the detail label
            // goes under it.
            Child(Field<GameObject>(dialog.GetComponent<MailDialog>(), "allObject").transform, "ReceiveDetailLabel", typeof(UILabel));
            // Starts inactive, so finding MailDialogPanel means the dialog was opened.
            dialog.SetActive(false);
            var footer = PlayerLoop.CreateSceneObject("FooterPanel", typeof(Garberex.Panel.FooterPanelControl));
            footer.transform.parent = home.transform;
            Child(footer.transform, "MenuButton", typeof(UIButton));
            Child(footer.transform, "ShopButton", typeof(UIButton));
            Field<GameObject>(footer.GetComponent<Garberex.Panel.FooterPanelControl>(), "menuPanelPrefab").transform.Find("AchievementPanel").GetComponent<UIPanel>();
        }

        /// <summary>The header prefab's labels, found by name when it is enabled.</summary>
        static void Header(Component root)
        {
            var header = Child(root.transform, "HeaderPanel");
            // Labels are added while the header is inactive, so HeaderPanelControl's Awake and
            // OnEnable run only at SetActive(true), with all four labels present.
            header.SetActive(false);
            foreach (string name in new[] { "UserName", "Magatama", "Koban", "Achievement" }) Child(header.transform, name, typeof(UILabel));
            header.AddComponent<Garberex.Panel.HeaderPanelControl>();
            header.SetActive(true);
        }

        static GameObject Child(Transform parent, string name, params Type[] components)
        {
            // The constructor adds each listed component type to the new object.
            var go = new GameObject(name, components);
            go.transform.parent = parent;
            return go;
        }

        /// <summary>
        /// Reads a non-public instance field on the object's runtime type; a private field declared
        /// on a base class is not found, and the call then throws.
        /// </summary>
        protected static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }
        static void Field(object o, string name, object value) { o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value); }

        /// <summary>Boots, logs in, fetches home, then loads the scene and waits until it is ready.</summary>
        protected static T Open<T>(GameHost host, string scene, object param = null) where T : SceneRootBase
        {
            host.BootToLogin();
            // refresh is a coroutine, so it runs on SceneLoader's behaviour; the wait on User
            // means home data has arrived before the scene is loaded.
            SceneLoader.Instance.StartCoroutine(GameDataManager.Instance.refresh(null));
            GameHost.Until(() => GameDataManager.Instance.User != null, "home");
            SceneLoader.Instance.loadScene(scene, param);
            T root = GameHost.UntilScene<T>();
            // isReady marks the scene's setup as done, so tests act only on a filled scene.
            GameHost.Until(() => root.isReady, scene + " ready");
            return root;
        }
    }

    public class ShopTests : ShopHomeLayout
    {
        static UIButton Button(string item, string name)
        {
            // Inactive buttons are included; First throws if the item has no button with that
            // name.
            return GameObject.Find(item).GetComponentsInChildren<UIButton>(true).First(b => b.name == name);
        }

        [Fact]
        public void BuyingAnItemSendsItAndUpdatesCoins()
        {
            using (var host = new GameHost())
            {
                var shop = Open<ShopScene>(host, "ShopScene");
                GameHost.Click(Button("item_1", "BuyButton"));
                var pop = UnityEngine.Object.FindObjectOfType<ItemDetailWindow>();
                // One press raises the count from 1 to 2, the num the body shows.
                pop.OnClickBuyPlus();
                GameHost.Click(pop.buyButton);
                shop.onClickItemBuyConfirmButton();
                GameHost.Until(() => host.Requests("/api/shop/common/buy").Length == 1, "buy");
                PlayerLoop.RunFor(1f);
                Assert.Contains("\"commodity_id\":1,\"currency_type\":2,\"num\":2", host.Requests("/api/shop/common/buy")[0].Body);
                Assert.Equal(9500, GameDataManager.Instance.User.coin);
                // The Koban header label follows the new coin value, with a thousands separator.
                Assert.Equal("9,500", GameObject.Find("Koban").GetComponent<UILabel>().text);
            }
        }

        [Fact]
        public void MagatamaPurchaseSendsTheReceiptOnlyWhenTheStorePaid()
        {
            using (var host = new GameHost())
            {
                var shop = Open<ShopScene>(host, "ShopScene", new ShopScene.SceneParam { openMitamaShop = true });
                GameHost.Until(() => GameObject.Find("item_11") != null, "magatama list");
                GameHost.Click(Button("item_11", "BuyButton"));
                GameHost.Until(() => GameObject.Find("BuyMagatamaConfirmPanel") != null, "confirm panel");
                // The store has not been told to pay, so this confirm ends on the error panel with
                // no payment request and no magatama added.
                shop.onClickMagatamaBuyConfirmButton();
                GameHost.Until(() => GameObject.Find("BuyErrorPanel") != null, "cancelled");
                Assert.Empty(host.Requests("/api/shop/payment/buy"));
                Assert.Equal(0, GameDataManager.Instance.User.paid_magatama);

                // From here the store pays, so the same confirm sends a receipt.
                Billing.Store.PayForTest(true);
                shop.onClickMagatamaBuyConfirmButton();
                GameHost.Until(() => GameObject.Find("BuyMagatamaResultPanel") != null, "bought");
                // payment_data is the store's receipt JSON, URL-encoded, so its opening brace and
                // quote appear as %7B%22.
                Assert.Contains("\"commodity_id\":11,\"payment_type\":2,\"payment_data\":\"%7B%22orderId%22", host.Requests("/api/shop/payment/buy")[0].Body);
                Assert.Equal(10, GameDataManager.Instance.User.paid_magatama);
                // A receipt the server accepted leaves no purchase pending.
                Assert.False(PurchaseManager.Instance.isIncompletePurchase());
            }
        }

        [Theory]
        [InlineData(0, 0, 95, 3001, 4)]   // no limit: up to the cap of 99 owned
        [InlineData(0, 0, 0, 1, 10)]      // koban (cap 999,999): 10 a purchase
        [InlineData(3, 1, 0, 3001, 2)]    // a purchase limit: what is left of it
        [InlineData(3, 3, 0, 3001, 0)]    // the limit reached: refused
        [InlineData(0, 0, 99, 3001, 0)]   // the cap owned: refused
        public void TheCountABuyMayTakeIsCapped(int limit, int purchased, int owned, int itemId, int most)
        {
            using (var host = new GameHost())
            {
                // One commodity with the row's purchase limit and purchased count, and the user's
                // owned count of that item.
                host.Reply("api/shop/common/list", 0, "{\"commodities\":[{\"id\":1,\"name\":\"a\",\"item\":{\"id\":" + itemId + ",\"num\":1,\"asset_id\":\"1\"},\"price_coin\":5,"
                    + "\"purchase_limit\":" + limit + ",\"purchased_count\":" + purchased + "}],\"user_items\":[{\"id\":" + itemId + ",\"num\":" + owned + "}]}");
                var shop = Open<ShopScene>(host, "ShopScene");
                GameHost.Click(Button("item_1", "BuyButton"));
                var pop = UnityEngine.Object.FindObjectOfType<ItemDetailWindow>();
                // When nothing may be bought, the detail window never opens and the error panel
                // shows instead; the test ends there.
                Assert.Equal(most == 0, pop == null);
                Assert.Equal(most == 0, GameObject.Find("BuyErrorPanel") != null);
                if (most == 0) return;
                // Twenty presses exceed every row's allowance, so the count stops at the cap; for
                // example, 95 owned of a 99 cap leaves 4, and a limit of 3 with 1 bought leaves 2.
                for (int i = 0; i < 20; i++) pop.OnClickBuyPlus();
                GameHost.Click(pop.buyButton);
                shop.onClickItemBuyConfirmButton();
                GameHost.Until(() => host.Requests("/api/shop/common/buy").Length == 1, "buy");
                // Matched with the closing brace, so num must be the last field of the body.
                Assert.Contains("\"num\":" + most + "}", host.Requests("/api/shop/common/buy")[0].Body);
            }
        }

        [Theory]
        [InlineData(3, 5000, true, false)]    // the yen limit reached: the limit dialog, no purchase
        [InlineData(1, 3000, false, false)]   // a limit left, the agreement declined: no purchase
        [InlineData(1, 3000, true, true)]     // a limit left, the agreement given: the confirm panel
        public void TheYenLimitCheckGatesThePurchase(int status, int limited, bool submit, bool proceeds)
        {
            using (var host = new GameHost())
            {
                // The row sets the check's status and limited amount; status 1 lets the agreement
                // dialog follow.
                host.Reply("api/shop/payment/check_limit", 0, "{\"status\":" + status + ",\"limited\":" + limited + "}");
                Open<ShopScene>(host, "ShopScene", new ShopScene.SceneParam { openMitamaShop = true });
                GameHost.Until(() => GameObject.Find("item_11") != null, "magatama list");
                GameHost.Click(Button("item_11", "BuyButton"));
                MonoBehaviour dialog = null;
                // Either dialog may be the one shown; the cast lets ?? take whichever is found.
                GameHost.Until(() => (dialog = (MonoBehaviour)UnityEngine.Object.FindObjectOfType<PaymentLimitDialog>()
                    ?? UnityEngine.Object.FindObjectOfType<Garberex.PaymentAgreementDialog>()) != null, "limit or agreement dialog");
                Assert.Equal(status != 1, dialog is PaymentLimitDialog);
                // A limited value of 5000 shows as 5,000 followed by the yen sign.
                if (status != 1) Assert.Equal("5,000 円", Field<UILabel>(dialog, "_LabelLimitYen").text);
                // Both dialog types have the private _SubmitButton and _CancelButton fields read
                // here.
                GameHost.Click(Field<UIButton>(dialog, submit ? "_SubmitButton" : "_CancelButton"));
                PlayerLoop.RunFor(1f);
                Assert.Equal(proceeds, GameObject.Find("BuyMagatamaConfirmPanel") != null);
            }
        }

        [Fact]
        public void AReceiptTheServerDidNotTakeIsSentAgainFromTheHomeAlert()
        {
            using (var host = new GameHost())
            {
                // The first buy reply is result 500 with null data, which leaves the receipt
                // untaken.
                host.Reply("api/shop/payment/buy", 500, "null");
                var shop = Open<ShopScene>(host, "ShopScene", new ShopScene.SceneParam { openMitamaShop = true });
                GameHost.Until(() => GameObject.Find("item_11") != null, "magatama list");
                Billing.Store.PayForTest(true);
                GameHost.Click(Button("item_11", "BuyButton"));
                GameHost.Until(() => GameObject.Find("BuyMagatamaConfirmPanel") != null, "confirm panel");
                shop.onClickMagatamaBuyConfirmButton();
                GameHost.Until(() => host.Requests("/api/shop/payment/buy").Length == 1, "buy");
                PlayerLoop.RunFor(1f);
                // The paid receipt stays pending in PurchaseManager.
                Assert.True(PurchaseManager.Instance.isIncompletePurchase());

                // From here on, the buy request gets the stub's usual reply.
                host.Reply("api/shop/payment/buy", System.IO.File.ReadAllText(System.IO.Path.Combine(GameHost.RepoRoot, "stubs/GameServer/data/api/shop/payment/buy.json")));
                SceneLoader.Instance.loadScene("HomeScene");
                PurchaseAlertDialog alert = null;
                // Loading home with a purchase pending brings up the alert, which must also be
                // active before it is clicked.
                GameHost.Until(() => (alert = UnityEngine.Object.FindObjectOfType<PurchaseAlertDialog>()) != null && alert.gameObject.activeInHierarchy, "purchase alert");
                PlayerLoop.Step();
                GameHost.Click(Field<UIButton>(alert, "_OkButton"));
                GameHost.Until(() => host.Requests("/api/shop/payment/buy").Length == 2, "receipt sent again");
                PlayerLoop.RunFor(1f);
                // The resent body is identical to the first, so the same receipt is sent again.
                Assert.Equal(host.Requests("/api/shop/payment/buy")[0].Body, host.Requests("/api/shop/payment/buy")[1].Body);
                Assert.False(PurchaseManager.Instance.isIncompletePurchase());
                // The store has no transaction left to restore once the receipt is completed.
                Assert.Empty(Billing.Store.Restore());
                Assert.Equal(10, GameDataManager.Instance.User.paid_magatama);
            }
        }

        [Theory]
        [InlineData("")]   // owning no items at all
        [InlineData("{\"id\":9,\"num\":1}")]   // owning others
        public void AnItemNotOwnedBeforeCountsWhatWasBought(string owned)
        {
            using (var host = new GameHost())
            {
                // Item 3001 is absent from user_items in both rows, so the shop starts from none
                // owned.
                host.Reply("api/shop/common/list", 0, "{\"commodities\":[{\"id\":1,\"name\":\"a\",\"item\":{\"id\":3001,\"num\":1,\"asset_id\":\"1\"},\"price_coin\":5}],\"user_items\":[" + owned + "]}");
                var shop = Open<ShopScene>(host, "ShopScene");
                string inventory = null;
                // Two buys: n is 4, then 1 after subtracting 3; the next step reaches -2 and ends
                // the loop.
                for (int n = 4; n >= 1; n -= 3)
                {
                    GameHost.Click(Button("item_1", "BuyButton"));
                    var pop = UnityEngine.Object.FindObjectOfType<ItemDetailWindow>();
                    // n - 1 presses take the count from 1 to n.
                    for (int i = 1; i < n; i++) pop.OnClickBuyPlus();
                    GameHost.Click(pop.buyButton);
                    shop.onClickItemBuyConfirmButton();
                    GameHost.Until(() => GameObject.Find("BuyResultPanel") != null, "bought");
                    PlayerLoop.RunFor(0.5f);
                    // After the first buy of 4, the second buy of 1 must show 4 before and 5
                    // after, proving the first purchase was counted although the item was not
                    // owned beforehand.
                    inventory = GameObject.Find("BuyResultPanel").GetComponentInChildren<UILabel>().text;
                    // Closes the result panel, so the next pass finds it only when it is shown
                    // again.
                    shop.onClickItemBuyResultButton();
                }
                Assert.Equal("所持数 4個 → 5個", inventory);
            }
        }
    }
}
