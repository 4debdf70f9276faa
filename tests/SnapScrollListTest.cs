/*
 * Builds a horizontal snapping list in code and checks where it settles. MakeList puts five
 * 100-wide items side by side in a 500-wide content under a 100-wide view, then adds
 * SnapScrollList and steps once. Each test snaps or drags, then measures along x the gap between
 * an item's world centre and the list's own centre.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Jobs 13, 14, 16, 18 (core list, blueprint picker, colour lists, garage): the snapping scroll list behind them, a row of five items 100 wide seen through a 100 wide view.
[Collection("Engine")]
public class SnapScrollListTest
{
    /// <summary>
    /// SetParent with false keeps local values, so sizeDelta and the anchoredPosition set later are
    /// relative to the parent.
    /// </summary>
    static RectTransform Rect(string name, Vector2 size, Transform parent = null)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        if (parent != null) rt.SetParent(parent, false);
        rt.sizeDelta = size;
        return rt;
    }

    static SnapScrollList MakeList(out RectTransform[] items)
    {
        var view = Rect("List", new Vector2(100, 50));
        var scroll = view.gameObject.AddComponent<ScrollRect>();
        scroll.content = Rect("Content", new Vector2(500, 50), view);
        items = new RectTransform[5];
        for (var i = 0; i < items.Length; i++)
        {
            items[i] = Rect("Item " + i, new Vector2(100, 50), scroll.content);
            // Positions -200, -100, 0, 100 and 200 put item centres 100 apart, with item 2 at the
            // content's centre.
            items[i].anchoredPosition = new Vector2(-200 + 100 * i, 0);
        }
        var list = view.gameObject.AddComponent<SnapScrollList>();
        // Set before the first step, so the list works along x from its first update.
        list.Vertical.Value = false;
        EngineHost.Step();
        return list;
    }

    /// <summary>
    /// The false argument picks the horizontal axis, matching the list; both centres are in world
    /// space, so they can be subtracted directly.
    /// </summary>
    static float Center(RectTransform rt) { return SnapScrollList.GetWorldCenter(rt, false); }

    [Fact]
    public void SnapToAPositionCentresThatItem()
    {
        EngineHost.Reset();
        RectTransform[] items;
        var list = MakeList(out items);

        list.Snap(1, immediate: true);
        EngineHost.Run(3);

        Assert.InRange(Center(items[1]) - Center((RectTransform)list.transform), -0.5f, 0.5f);
        Assert.Equal(1, list.CurrentItemIndex.Value);
    }

    [Fact]
    public void ReleasingADragSettlesOnTheNearestItem()
    {
        EngineHost.Reset();
        RectTransform[] items;
        var list = MakeList(out items);
        // Starting on the last item means a rightward drag brings earlier items towards the
        // middle.
        list.Snap(4, immediate: true);
        EngineHost.Run(3);

        var go = list.gameObject;
        var pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute<IPointerDownHandler>(go, pointer, (h, d) => h.OnPointerDown((PointerEventData)d));
        ExecuteEvents.Execute<IBeginDragHandler>(go, pointer, (h, d) => h.OnBeginDrag((PointerEventData)d));
        // Dragged right by 130: item 3 comes nearest to the middle.
        pointer.delta = new Vector2(10, 0);
        // Thirteen drags of 10 move the content 130 right: item 4 ends 130 right of the middle and
        // item 3, 100 to its left, only 30 right of it, so item 3 is nearest.
        CoreScene.Drag(go, pointer, 13);
        // Ten more drag events with no movement come before the release, so the last delta the
        // list sees is zero.
        pointer.delta = Vector2.zero;
        CoreScene.Drag(go, pointer, 10);
        ExecuteEvents.Execute<IEndDragHandler>(go, pointer, (h, d) => h.OnEndDrag((PointerEventData)d));
        Assert.True(list.Snapping.Value);

        // 600 frames give the settling time to finish; the final check allows 1 unit either way.
        EngineHost.Run(600);
        Assert.Equal(3, list.TargetItemIndex.Value);
        Assert.InRange(Center(items[3]) - Center((RectTransform)list.transform), -1f, 1f);
    }
}
