using System.Collections.Generic;
using SYDENOR.SelectionManagement;
using Xunit;

namespace SYDENOR.Tests
{
    public class SelectionTests
    {
        private class Item : ISelectable
        {
            public bool Selected { get; set; }
            public bool SingleSelected { get; private set; }
            /// <summary>
            /// The empty delegate keeps the event from ever being null.
            /// </summary>
            public event SelectionChangeEvent OnSelectionChanged = delegate { };

            public void SetAsSingleSelected(bool singleSelected)
            {
                SingleSelected = singleSelected;
            }
        }

        [Fact]
        public void ClickSelectsOneObjectAndMultiSelectionAddsMore()
        {
            var manager = new SelectionManager(true);
            Item a = new Item(), b = new Item(), c = new Item();

            manager.ObjectClicked(a);
            // A click replaces the selection: a is unselected and b alone is selected.
            manager.ObjectClicked(b);
            Assert.Equal(new ISelectable[] { b }, manager.Selection);
            Assert.False(a.Selected);
            Assert.True(b.Selected && b.SingleSelected);

            // SetObjectSelected adds to the selection. With two objects selected, neither is
            // single-selected.
            manager.SetObjectSelected(c, true);
            Assert.Equal(new ISelectable[] { b, c }, manager.Selection);
            Assert.False(b.SingleSelected);
            Assert.False(c.SingleSelected);
        }

        [Fact]
        public void SingleSelectionFlagFollowsTheOnlySelectedObject()
        {
            var manager = new SelectionManager(true);
            Item a = new Item(), b = new Item();
            manager.SetObjectSelected(a, true);
            manager.SetObjectSelected(b, true);

            // Removing a leaves b as the only selected object, so b becomes single-selected.
            manager.SetObjectSelected(a, false);

            Assert.False(a.SingleSelected);
            Assert.True(b.SingleSelected);
            manager.UnselectAll();
            Assert.False(b.SingleSelected);
            Assert.Empty(manager.Selection);
        }

        [Fact]
        public void UnselectAllClearsEveryFlagBeforeReporting()
        {
            var manager = new SelectionManager(true);
            Item a = new Item(), b = new Item();
            manager.SetObjectSelected(a, true);
            manager.SetObjectSelected(b, true);
            var seen = new List<bool>();
            // There is one report per object, and each sees every flag already cleared.
            manager.OnObjectSelectionChanged += obj => seen.Add(a.Selected || b.Selected);

            manager.UnselectAll();

            Assert.Equal(new[] { false, false }, seen);
        }

        [Fact]
        public void InactiveManagerAndRepeatedStatesChangeNothing()
        {
            var manager = new SelectionManager(false);
            var a = new Item();
            var events = 0;
            manager.OnObjectSelectionChanged += obj => events++;

            manager.ObjectClicked(a);
            // Clicking an already selected object or selecting it again raises no further event.
            manager.ObjectClicked(a);
            manager.SetObjectSelected(a, true);
            Assert.Equal(1, events);

            // Once inactive, the manager ignores UnselectAll and unselection, so a stays selected.
            manager.Active = false;
            manager.UnselectAll();
            manager.SetObjectSelected(a, false);
            Assert.True(a.Selected);
            Assert.Equal(1, events);
        }
    }
}
