/*
 * Checks grid routing, where a point code is 10000*row + column and MapArr and CtrMapArr are
 * indexed [row-1, column-1]. The route leaves out the start and ends on the target, skips locked
 * and obstacle points, and stops at the last reachable point when the way is shut.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AgvServer;
using Xunit;

public class MapTests
{
    [Fact]
    public void FindPathTmp_OnOpenMap_ClosesColumnGapThenRowGap()
    {
        var path = new List<int>();
        new DmMap().FindPathTmp(10001, 30004, path);
        // From (1,1) to (3,4), the column gap of three is closed first along row 1, then the row
        // gap of two down column 4.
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
        // Cleared so the assertion sees only the second route.
        path.Clear();
        map.FindPathTmp(10001, 10005, path);
        Assert.Equal(new List<int> { 10002 }, path);
        // The locked point 10003 reads 0 in MapArr but keeps 1 in CtrMapArr.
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

    [Fact]
    public void Obstacles_FromObstacleTxt_AreMarked2_AndAvoided()
    {
        // Read relative to the working directory, one point code per line.
        int[] obstacles = File.ReadAllLines("Obstacle.txt").Select(int.Parse).ToArray();
        Assert.NotEmpty(obstacles);
        var map = new DmMap();
        for (int row = 1; row <= map.MapHeight; row++)
        {
            for (int column = 1; column <= map.MapWidth; column++)
            {
                uint expected = obstacles.Contains(10000 * row + column) ? 2u : 1u;
                Assert.Equal(expected, map.MapArr[row - 1, column - 1]);
                Assert.Equal(expected, map.CtrMapArr[row - 1, column - 1]);
            }
        }
        var path = new List<int>();
        // Starts three columns left of the first obstacle and ends two rows below and three
        // columns right of it.
        map.FindPathTmp(obstacles[0] - 3, obstacles[0] + 20003, path);
        Assert.Equal(obstacles[0] + 20003, path[path.Count - 1]);
        Assert.Empty(path.Intersect(obstacles));
    }
}
