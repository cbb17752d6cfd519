using System.Collections.Generic;
using AgvServer;
using Xunit;

public class MapTests
{
    [Fact]
    public void FindPathTmp_OnOpenMap_ClosesColumnGapThenRowGap()
    {
        var path = new List<int>();
        new DmMap().FindPathTmp(10001, 30004, path);
        Assert.Equal(new List<int> { 10002, 10003, 10004, 20004, 30004 }, path);
    }

    [Fact]
    public void LockedPoint_IsNeverSteppedOn_AndAShutWayStopsShort()
    {
        var map = new DmMap();
        map.LockPoint(new List<int> { 10003 });
        var path = new List<int>();
        map.FindPathTmp(10001, 10005, path);
        Assert.DoesNotContain(10003, path);
        Assert.Equal(10005, path[path.Count - 1]);

        // 10002 is boxed in by the locked 10003 and 20002: no step leads on.
        map.LockPoint(new List<int> { 20002 });
        path.Clear();
        map.FindPathTmp(10001, 10005, path);
        Assert.Equal(new List<int> { 10002 }, path);
        Assert.Equal(0u, map.MapArr[0, 2]);
        Assert.Equal(1u, map.CtrMapArr[0, 2]);
    }

    [Fact]
    public void SetPoint_TakesColumnThenRow()
    {
        var map = new DmMap();
        map.SetPoint(7, 3, 5);
        Assert.Equal(5u, map.MapArr[3, 7]);
    }
}
