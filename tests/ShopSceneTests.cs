/*
 * Walks into the shop from the office and checks its four footer actions: the gift on the first
 * visit, buying for gold, trading stones (item 48) for equipment, and selling. EnterShop makes a
 * one-partner save with 1000G and sets the visited flag before moving, which decides whether the
 * first-visit talk runs. Buying and selling share a count dialog whose field, button and total are
 * read through the live ShopScene found by Shop. Each test then checks both the screen text and
 * the saved counts and money.
 */
using Xunit;

namespace GameTests
{
    /// <summary>ShopScene: first-visit gift, buy for gold, trade 稀鉱石, sell.</summary>
    public class ShopSceneTests : GameTest
    {
        private static ShopScene Shop { get { return UnityEngine.Object.FindObjectOfType<ShopScene>(); } }

        /// <summary>Opens slot 1 (partner chara 1) and walks from the office to the shop through the move menu.</summary>
        private static void EnterShop(bool visited = true)
        {
            MakeSave(1);
            OpenSave();
            // Set after OpenSave but before the move, so the shop reads it when it opens.
            Game.nowData.isVisitedShop = visited;
            Click("footerBtn5");
            Click("shopBtn");
            Wait(1);
        }

        [Fact]
        public void FirstVisitTalkLocksButtonsThenGivesRecoveryItemsOnce()
        {
            EnterShop(false);
            Assert.Contains("いらっしゃーい。\\n冒険者さんかな？", Screen());
            Click("footerBtn1");
            // While the shopkeeper talks the footer does nothing and no buy list opens.
            Assert.DoesNotContain("アイテム購入", Screen());
            for (int i = 0; i < 4; i++) Click("characterBtn");
            Assert.Contains("お近づきの印にこちら貰ってくださいな♪", Screen());
            // Four lines in, the gift is announced but not yet given.
            Assert.Equal(0, Count(4));

            Click("characterBtn");
            Assert.Contains("よろず屋の店主から\\n回復アイテムを貰いました。", Screen());
            // The fifth click hands over 5 of item 4, 2 of item 7 and 1 of item 10, and marks the
            // shop as visited.
            Assert.Equal(new[] { 5, 2, 1 }, new[] { Count(4), Count(7), Count(10) });
            Assert.True(Game.nowData.isVisitedShop);

            GoTo("ShopScene");
            Click("characterBtn");
            Assert.DoesNotContain("冒険者さんかな？", Screen());
            Assert.DoesNotContain("回復アイテムを貰いました", Screen());
            // Coming back does not repeat the talk or the gift, so item 4 stays at 5.
            Assert.Equal(5, Count(4));
        }

        [Fact]
        public void BuyForGoldChecksTheCountAndTheMoney()
        {
            EnterShop();
            Click("footerBtn1");
            Click("cellBtn", 4); // ポーション 50G, 1000G -> at most 20
            // The maximum is the money divided by the price: 1000 / 50 = 20.
            Assert.Contains("confirmCountText: / 20", Screen());

            foreach (string bad in new[] { "", "0" })
            {
                Host.TypeText("confirmCountField", bad);
                // An empty or zero count dims the button to half alpha, and pressing it buys
                // nothing.
                Assert.Equal(0.5f, Shop.confirmCountDialogBtn.image.color.a);
                Click("confirmCountDialogBtn");
                Assert.Equal(1000, Game.nowData.money);
                Assert.Equal(0, Count(4));
            }

            Host.TypeText("confirmCountField", "25");
            // A count over the maximum is cut back to 20 in the field itself.
            Assert.Equal("20", Shop.confirmCountField.text);
            Assert.Equal(1f, Shop.confirmCountDialogBtn.image.color.a);
            Assert.Contains("合計：1000G", Screen());
            Click("confirmCountDialogBtn");
            Assert.Contains("ポーションを\\n20個購入しました。", Screen());
            Assert.Contains("所持金 0G", Screen());
            Assert.Equal(0, Game.nowData.money);
            Assert.Equal(20, Count(4));

            CloseTop();
            Click("footerBtn1");
            Click("cellBtn", 4);
            // With 0G left the shop refuses at once and opens no count dialog.
            Assert.Contains("お金が足りません。", Screen());
            Assert.DoesNotContain("購入数", Screen());
        }

        [Fact]
        public void TradeStonesForOneOffEquipment()
        {
            EnterShop();
            Game.addItem(48, 12);
            Click("footerBtn2");
            Click("cellBtn", 1); // 鉄の剣, 3 stones
            Assert.Contains("稀鉱石3個と\\n鉄の剣を交換しますか？", Screen());
            Assert.Contains("singleBtnText: 交換する", Screen());
            Click("singleBtn");
            Assert.Contains("鉄の剣を\\n受け取りました。", Screen());
            // 12 - 3 stones leaves 9, and item 30 is now held.
            Assert.Equal(9, Count(48));
            Assert.Equal(1, Count(30));
            Assert.Contains("detail2: 入手済", Screen());

            CloseTop();
            // A held one-off item's row is disabled, so the click opens nothing.
            Click("cellBtn", 1); // now disabled: nothing happens
            Assert.DoesNotContain("交換しますか", Screen());
            Click("cellBtn", 2); // ミスリルの剣, 10 stones
            // The next item needs 10 stones; with 9 held the message gives the one missing.
            Assert.Contains("稀鉱石が1個足りません。", Screen());
            Assert.Equal(9, Count(48));
        }

        [Fact]
        public void TradeListMarksHeldOneOffsAndRepeatsTheOthers()
        {
            EnterShop();
            Game.addItem(30, 1);
            Click("footerBtn2");
            Assert.Contains("detail2: 入手済", Screen());
            Click("cellBtn", 1);
            Assert.DoesNotContain("交換しますか", Screen());
            // Item 38 is not a one-off, so it stays tradable even when one is already held.
            Click("cellBtn", 9); // 聖霊の羽 (type 1023), 8 stones, none held
            Assert.Contains("稀鉱石が8個足りません。", Screen());

            CloseTop();
            CloseTop();
            Game.addItem(38, 1);
            Game.addItem(48, 8);
            Click("footerBtn2");
            Click("cellBtn", 9);
            Click("singleBtn");
            // With 8 stones the trade goes through again, giving a second copy and using up every
            // stone.
            Assert.Equal(2, Count(38));
            Assert.Equal(0, Count(48));
        }

        [Fact]
        public void SellTakesItemsAndPays()
        {
            EnterShop();
            Game.addItem(4, 3);
            Click("footerBtn4");
            Assert.Contains("【売却アイテム】", Screen());
            Click("cellBtn", 4); // ポーション, 25G each
            // The sell maximum is the number held, here 3.
            Assert.Contains("confirmCountText: / 3", Screen());
            Assert.Contains("売却数", Screen());
            Host.TypeText("confirmCountField", "2");
            Click("confirmCountDialogBtn");
            Assert.Contains("ポーションを\\n2個売却しました。", Screen());
            // 2 × 25G added to 1000G gives 1050G.
            Assert.Contains("所持金 1050G", Screen());
            Assert.Equal(1050, Game.nowData.money);
            Assert.Equal(1, Count(4));
        }

        [Fact]
        public void SellListLeavesOutStonesAndWornEquipment()
        {
            EnterShop();
            // Removes one each of items 1 to 3, leaving only the stones and the worn item, neither
            // of which may be sold.
            for (int id = 1; id <= 3; id++) Game.addItem(id, -1);
            Game.addItem(48, 5);
            Game.addItem(30, 1);
            Game.loadItem(30).equip(1);
            Click("footerBtn4");
            Assert.Contains("売却可能なアイテムを\\n持っていません。", Screen());
            Assert.DoesNotContain("【売却アイテム】", Screen());
        }
    }
}
