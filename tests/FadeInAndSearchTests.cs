/*
 * Two checks read game objects directly. First, the title's start button fades in from whatever
 * alpha it starts at, rising in step with the menu button. Second, DungeonScene's private search,
 * invoked 1500 times through reflection, gives groups of one, two and three monsters about equally
 * often.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>The start button's fade-in and the dungeon search's group size.</summary>
    public class FadeInAndSearchTests : GameTest
    {
        [Fact]
        public void StartButtonFadesInFromItsOwnAlpha()
        {
            Host.Reset(prefsFile);
            Host.LoadSceneNow("StartScene");
            StartScene title = Object.FindObjectOfType<StartScene>();
            title.startBtn.image.color = new Color(1f, 1f, 1f, 0.5f);
            Host.RunFrames(70); // about 50 frames for the lock to fade, then the buttons rise by 0.02 a frame
            float menu = title.menuBtn.image.color.a;
            Assert.InRange(menu, 0.1f, 0.9f);
            // Both buttons gain the same amount, so the start button stays 0.5 above the menu
            // button, compared to three decimal places.
            Assert.Equal(0.5f + menu, title.startBtn.image.color.a, 3);
        }

        [Fact]
        public void SearchDrawsTheGroupSizeOnce()
        {
            MakeSave(1);
            // Marking the boss as killed keeps it from being forced into the draws.
            Game.setKilledMonster(201); // no boss fight in the first dungeon
            Game.setDungeonData(new DungeonDataModel(1));
            OpenSave();
            DungeonScene dungeon = Object.FindObjectOfType<DungeonScene>();
            MethodInfo search = typeof(DungeonScene).GetMethod("search", BindingFlags.Instance | BindingFlags.NonPublic);
            var sizes = new List<int>();
            for (int i = 0; i < 1500; i++)
            {
                // The list is emptied each time, so every group comes from a single search.
                Game.nowData.dungeon.monsterList = new List<MonsterModel>();
                search.Invoke(dungeon, null);
                List<MonsterModel> group = Game.nowData.dungeon.monsterList;
                // Empty results (nothing found or an ore) and groups led by 117 are left out of
                // the count.
                if (group.Count > 0 && group[0].id != 117) sizes.Add(group.Count);
            }
            foreach (int size in new[] { 1, 2, 3 })
            {
                // Each size must take between 25% and 42% of the groups, which is around a third.
                Assert.InRange(sizes.Count(s => s == size) / (double)sizes.Count, 0.25, 0.42);
            }
        }
    }
}
