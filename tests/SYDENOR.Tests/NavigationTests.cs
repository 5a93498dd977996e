/*
 * Checks NavigationManager's history and its open and close calls with a Page context that appends
 * "open name" or "close name" to a list shared by every page of a test, so one list gives the
 * order of calls across pages. Tests register contexts, step back and forward, then compare
 * Current, the history counts, the Opened flags and that log; one also builds a
 * UINavigationHistory bar on the manager.
 */
using System.Collections.Generic;
using SYDENOR.Navigation;
using Xunit;

namespace SYDENOR.Tests
{
    [Collection("Start")]
    public class NavigationTests
    {
        /// <summary>
        /// Pages only record their calls; navigation, Opened included, is left to the
        /// NavigationContext base.
        /// </summary>
        private class Page : NavigationContext
        {
            private readonly string _name;
            private readonly List<string> _log;

            public Page(string name, List<string> log, Page parent = null, bool needParent = false)
            {
                _name = name;
                _log = log;
                Parent = parent;
                NeedParent = needParent;
            }

            public override void OnOpen()
            {
                _log.Add("open " + _name);
            }

            public override void OnClose()
            {
                _log.Add("close " + _name);
            }
        }

        [Fact]
        public void GoesBackAndForwardThroughTheHistory()
        {
            var log = new List<string>();
            var manager = new NavigationManager();
            Page a = new Page("a", log), b = new Page("b", log), c = new Page("c", log);
            manager.SetAndRegisterContext(a);
            manager.SetAndRegisterContext(b);
            manager.SetAndRegisterContext(c);

            // After a, b and c are registered c is current; two steps back reach a and put b and c
            // in the forward history, hence NextCount 2.
            manager.GoToPrevious();
            manager.GoToPrevious();
            Assert.Same(a, manager.Current);
            Assert.Equal(2, manager.NextCount);

            manager.GoToNext();
            Assert.Same(b, manager.Current);
            Assert.True(b.Opened);
            Assert.False(a.Opened);
            // Each switch closes the context being left before opening the next one, as the pairs
            // in this log show.
            Assert.Equal(new[] { "open a", "close a", "open b", "close b", "open c", "close c", "open b", "close b", "open a", "close a", "open b" }, log);
        }

        [Fact]
        public void NewContextDropsForwardHistoryAndOldestBeyondTheCap()
        {
            var log = new List<string>();
            var manager = new NavigationManager(2);
            Page a = new Page("a", log), b = new Page("b", log), c = new Page("c", log);
            manager.SetAndRegisterContext(a);
            manager.SetAndRegisterContext(b);
            manager.GoToPrevious();

            // Going back from b left a current with b ahead; registering c drops b, so a then c
            // remain: NextCount 0 and, as asserted, HistoryCount 2 with the current context
            // counted.
            manager.SetAndRegisterContext(c);
            Assert.Equal(0, manager.NextCount);
            Assert.Equal(2, manager.HistoryCount);

            manager.GoToPrevious();
            // The second step back finds nothing before a and leaves it current, with only c
            // ahead.
            manager.GoToPrevious();
            Assert.Same(a, manager.Current);
            Assert.Equal(1, manager.NextCount);
        }

        [Fact]
        public void SettingTheCurrentContextAgainRaisesNothing()
        {
            var manager = new NavigationManager();
            var a = new Page("a", new List<string>());
            var events = 0;
            manager.OnPostContextSet += (previous, next) => events++;

            manager.SetAndRegisterContext(a);
            // Registering the context already current adds no entry and raises no event, and
            // stepping back with nothing earlier raises none either: one event, one entry.
            manager.SetAndRegisterContext(a);
            manager.GoToPrevious();

            Assert.Equal(1, events);
            Assert.Equal(1, manager.HistoryCount);
        }

        [Fact]
        public void HistoryBar_OnAChildHiddenFromHistory_StillEnablesBack()
        {
            UnityEngine.FrameLoop.Reset();
            var log = new List<string>();
            var manager = new NavigationManager();
            var bar = Prefabs.Instantiate<UINavigationHistory>();
            bar.Init(manager);
            var list = new Page("list", log) { DisplayInHistory = true };
            // filter is list's child and leaves DisplayInHistory at its default; the back button
            // is still expected to be enabled once filter is current.
            var filter = new Page("filter", log, list);

            manager.SetAndRegisterContext(list);
            manager.SetAndRegisterContext(filter);

            Assert.True(bar.transform.Find("_previousButton").GetComponent<UnityEngine.UI.Button>().interactable);
        }

        [Fact]
        public void DependentChildKeepsItsParentOpen()
        {
            var log = new List<string>();
            var manager = new NavigationManager();
            var home = new Page("home", log);
            var list = new Page("list", log, home, true);
            var item = new Page("item", log, list, true);

            manager.SetAndRegisterContext(item);
            Assert.True(home.Opened && list.Opened);
            // item is the only Page whose Parent is list, so this holds only if the search starts
            // at item itself.
            Assert.Same(list, item.GetContextInParent<Page>().Parent);

            // Moving to list, already open as item's parent, closes only item and opens nothing
            // again.
            manager.SetAndRegisterContext(list);
            Assert.Equal(new[] { "open home", "open list", "open item", "close item" }, log);

            manager.SetAndRegisterContext(new Page("other", log));
            Assert.False(home.Opened);
            // Leaving for an unrelated page closes list before home, the child before its parent,
            // then opens other: the three entries after the first four.
            Assert.Equal(new[] { "close list", "close home", "open other" }, log.GetRange(4, 3));
        }
    }
}
