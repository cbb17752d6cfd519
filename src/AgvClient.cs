/*
 * Decodes and encodes a fixed-layout binary status packet, and keeps a grid map of point codes for
 * a greedy step-by-step path search. CommandEF writes a header, its fields and a check byte
 * through CMyBuffer, and reads them back in the same order, throwing if the check byte disagrees.
 * DmMap builds a 20-by-90 grid where 1 marks a free cell. It fills obstacle cells with 2 from
 * Obstacle.txt and lets callers lock cells with 0. FindPathTmp only steps onto cells still at 1.
 * Point codes count rows and columns from 1, while array indexes count from 0.
 */
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// AGV服务器
/// </summary>
namespace AgvServer
{
    /// <summary>
    /// 回应指令入库包
    /// </summary>
    internal class CommandEF : CommandBase
    {
        /// <summary>
        /// 小车ID
        /// </summary>
        public ushort CarID;
        /// <summary>
        /// 数据包ID
        /// </summary>
        public uint DataPkgID;
        /// <summary>
        /// 下位机（开发板）时间戳
        ///  24 位无符号整形表示（ 单位： ms）
        /// </summary>
        public uint SystemTime;
        /// <summary>
        /// 顶部相机转角
        /// 16bits
        /// </summary>
        public ushort TopCameraAngle;
        /// <summary>
        /// 顶部图像偏差 X
        /// 16bits
        /// </summary>
        public short TopXbias;
        /// <summary>
        /// 顶部图像偏差 Y
        /// 16bits
        /// </summary>
        public short TopYbias;
        /// <summary>
        /// 底部相机转角
        /// 16bits
        /// </summary>
        public ushort LowerCameraAngle;
        /// <summary>
        /// 底部图像偏差 X
        /// 16bits
        /// </summary>
        public short LowerXbias;
        /// <summary>
        /// 底部图像偏差 Y
        /// 16bits
        /// </summary>
        public short LowerYbias;
        /// <summary>
        /// 障碍物距离
        /// </summary>
        public ushort ObstacleDistance;
        /// <summary>
        /// Z 轴角速度
        /// 16bits
        ///  以速度值乘以方向标志得到
        ///  规定顺时针为正，逆时针为负
        /// </summary>
        public short GyroscopeZpalstance;
        /// <summary>
        /// 旋转开关（顶部）
        /// 16bits
        /// 1 是正向，2 是逆向 , 0 是未启动
        /// </summary>
        public ushort RotaryTopSwitch;
        /// <summary>
        /// 旋转开关（底部）
        /// 16bits
        /// 1 是正向，2 是逆向 , 0 是未启动
        /// </summary>
        public ushort RotaryLowerSwitch;
        /// <summary>
        /// 系统故障
        /// 32bits 每一位表示一个错误
        /// bit1：电机错误
        /// bit2：超声波传感器错误
        /// bit3：CAN 通讯错误
        /// bit4：IMU 数据错误
        /// bit5：IO 错误
        /// bit6：相机错误
        /// </summary>
        public int SystemError;
        /// <summary>
        /// 系统电压
        /// 16bits 0.1
        /// </summary>
        public int SystemVoltage;
        /// <summary>
        /// Sets the packet type and the length byte; Pack writes both into the header and also
        /// passes PkgLen to the check-byte calculation.
        /// </summary>
        public CommandEF() : base()
        {
            PkgType = 0xEF;
            // With two-byte words and four-byte integers, the bytes from the first header byte
            // through SystemVoltage add up to 41 (5 header + 2 + 4 + 4 + 20 + 4 + 2), so the check
            // byte comes after them.
            PkgLen = 41;
        }
        /// <summary>
        /// The write order here must match the read order in Unpack exactly; fields carry no tags,
        /// so inserting or reordering one write shifts every later field.
        /// </summary>
        public override byte[] Pack()
        {
            CMyBuffer buffer = new CMyBuffer();
            // Three 127 bytes open the frame; Unpack skips them without checking their values.
            buffer.WriteByte(127);
            buffer.WriteByte(127);
            buffer.WriteByte(127);
            buffer.WriteByte(PkgType);
            buffer.WriteByte(PkgLen);
            buffer.WriteWord(CarID);
            buffer.WriteInteger(DataPkgID);
            buffer.WriteInteger(SystemTime);
            buffer.WriteWord(TopCameraAngle);
            buffer.WriteWord(TopXbias);
            buffer.WriteWord(TopYbias);
            buffer.WriteWord(LowerCameraAngle);
            buffer.WriteWord(LowerXbias);
            buffer.WriteWord(LowerYbias);
            buffer.WriteWord(ObstacleDistance);
            buffer.WriteWord(GyroscopeZpalstance);
            buffer.WriteWord(RotaryTopSwitch);
            buffer.WriteWord(RotaryLowerSwitch);
            buffer.WriteInteger(SystemError);
            // SystemVoltage is written as a word like the 16-bit fields, and Unpack casts it back
            // through ushort, so after a round trip it lies in 0 to 65535.
            buffer.WriteWord(SystemVoltage);
            // The check byte is computed from the bytes written so far and PkgLen, then appended
            // last; GetBytes is called again afterwards so the returned array includes it.
            buffer.WriteByte(Utils.CheckCodeCRC(buffer.GetBytes(), PkgLen));
            return buffer.GetBytes();
        }

        public override void Unpack(byte[] data)
        {
            // Logs on every call, before any parsing.
            Log.Info("正常模式");
            CMyBuffer buffer = new CMyBuffer(data);
            buffer.ReadByte();
            buffer.ReadByte();
            buffer.ReadByte();
            // Type and length are taken from the packet and overwrite the constructor values, so
            // the check below uses the length the packet itself claims.
            PkgType = (byte)buffer.ReadByte();
            PkgLen = (byte)buffer.ReadByte();
            CarID = (ushort)buffer.ReadWord();
            DataPkgID = (uint)buffer.ReadInteger();
            SystemTime = (uint)buffer.ReadInteger();
            TopCameraAngle = (ushort)buffer.ReadWord();
            TopXbias = (short)buffer.ReadWord();
            TopYbias = (short)buffer.ReadWord();
            LowerCameraAngle = (ushort)buffer.ReadWord();
            LowerXbias = (short)buffer.ReadWord();
            LowerYbias = (short)buffer.ReadWord();
            ObstacleDistance = (ushort)buffer.ReadWord();
            GyroscopeZpalstance = (short)buffer.ReadWord();
            RotaryTopSwitch = (ushort)buffer.ReadWord();
            RotaryLowerSwitch = (ushort)buffer.ReadWord();
            SystemError = buffer.ReadInteger();
            SystemVoltage = (ushort)buffer.ReadWord();
            // The stored check byte is read only after all fields; the recomputation is given the
            // whole received array and the PkgLen read from it.
            byte crc = (byte)buffer.ReadByte();
            byte checkval = Utils.CheckCodeCRC(data, PkgLen);
            // A mismatch is logged and thrown, so the caller does not go on with the fields above,
            // which then come from the bad packet.
            if (crc != checkval)
            {
                Log.Error("CRC校验失败！");
                throw new InvalidDataException("CRC校验失败！");
            }
        }
    }

    /// <summary>
    /// Keeps two grids of the same size: MapArr, which SetPoint and LockPoint change, and
    /// CtrMapArr, a snapshot taken once in the constructor after obstacles are loaded and not
    /// written anywhere else in this class.
    /// </summary>
    public class DmMap
    {
        public uint[,] MapArr; //地图 点位编码 10000*行+列
        public uint[,] CtrMapArr;
        /// <summary>
        /// Field initializers run before the constructor body, so these sizes are already set when
        /// the arrays are allocated; changing them later does not resize the arrays.
        /// </summary>
        public int MapWidth = 90;
        public int MapHeight = 20;
        public int DmCodeDistance = 15;
        public DmMap()
        {
            MapArr = new uint[MapHeight, MapWidth];
            CtrMapArr = new uint[MapHeight, MapWidth];
            for (int i = 0; i < MapHeight; i++)
            {
                for (int j = 0; j < MapWidth; j++)
                {
                    // 1 marks a walkable cell, and it is the only value FindPathTmp accepts.
                    MapArr[i, j] = 1;
                }
            }
            // Obstacle must run before the copy below so that CtrMapArr includes the obstacle
            // cells.
            Obstacle();

            for (int i = 0; i < MapHeight; i++)//复制地图矩阵 空间换时间
            {
                for (int j = 0; j < MapWidth; j++)
                {
                    CtrMapArr[i, j] = MapArr[i, j];
                }
            }
        }

        /// <summary>
        /// Takes the zero-based column first and then the row, unlike the one-based point codes
        /// used elsewhere; out-of-range indexes throw IndexOutOfRangeException.
        /// </summary>
        public void SetPoint(int idx, int idy, uint pointval)
        {
            MapArr[idy, idx] = pointval;
        }
        /// <summary>
        /// 邻域遍历试探寻找路径
        /// </summary>
        /// <param name="StartPoint">起点 01转移到10</param>
        /// <param name="EndPoint">终点</param>
        /// <param name="Path">路径点队列</param>
        public void FindPathTmp(int StartPoint, int EndPoint,List<int> Path)
        {
            // Point codes are 10000*row+column, both counted from 1, so 30015 is row 3, column 15
            // and maps to array index [2,14].
            int BeginColumn = StartPoint % 10000 - 1;
            int BeginRow = StartPoint / 10000 - 1;
            int EndColumn = EndPoint % 10000 - 1;
            int EndRow = EndPoint / 10000 - 1;

            // Picks one preferred next point and two side points. While the columns differ, the
            // preferred move is one column toward the end and the sides are the cells one row
            // above and below. Only when the columns match does the row branch run, because
            // NextPoint is then still 0. Example: from 30015 to 30020 the preferred point is 30016
            // and the sides are 20015 and 40015. The start code itself is never added to Path.
            int NextPoint = 0;
            int NextPoint1 = 0;
            int NextPoint2 = 0;
            int NextRow = 0;
            int NextColumn = 0;
            int NextVal = 0;
            // When start equals end nothing is added and the method returns, which ends the
            // recursion.
            if (StartPoint != EndPoint)
            {
                if (BeginColumn < EndColumn&&NextPoint == 0)
                {
                    NextPoint = StartPoint + 1;
                    NextPoint1 = StartPoint - 10000;
                    NextPoint2 = StartPoint + 10000;
                }
                else if (BeginColumn > EndColumn && NextPoint == 0)
                {
                    NextPoint = StartPoint - 1;
                    NextPoint1 = StartPoint - 10000;
                    NextPoint2 = StartPoint + 10000;
                }
                if (BeginRow < EndRow && NextPoint == 0)
                {
                    NextPoint = StartPoint + 10000;
                    NextPoint1 = StartPoint - 1;
                    NextPoint2 = StartPoint + 1;
                }
                else if (BeginRow > EndRow && NextPoint == 0)
                {
                    NextPoint = StartPoint - 10000;
                    NextPoint1 = StartPoint - 1;
                    NextPoint2 = StartPoint + 1;
                }
                // Codes at or below 10000 are skipped; this covers 0 for an unset candidate and
                // the codes produced by stepping up from row 1, such as 30015 - 10000 * 3 = 15.
                if (NextPoint > 10000)
                {
                    NextColumn = NextPoint % 10000 - 1;
                    NextRow = NextPoint / 10000 - 1;
                    // The bounds test comes before the array read, so an out-of-grid code never
                    // indexes MapArr; cells at 0 (locked) or 2 (obstacle) are rejected.
                    if (NextColumn>-1 && NextRow> -1 && NextColumn<MapWidth && NextRow<MapHeight&&MapArr[NextRow,NextColumn]==1)
                    {
                        // Rebuilds the code from the indexes, which gives back NextPoint itself.
                        NextVal= (NextRow + 1) * 10000 + NextColumn + 1;
                        for (int i = 0; i < Path.Count; i++)//目标点正确后对路径中每个点进行判断 如果出现重复则重新查找
                        {
                            if (NextVal == Path[i])
                            {
                                NextVal = 0;
                                break;
                            }
                        }
                        // The first acceptable candidate is appended and followed recursively.
                        // Returning right after means the later candidates from this point are
                        // never tried, so there is no backtracking. Because a point already in
                        // Path is never added again, the recursion depth is at most the 1800 cells
                        // of the grid. If all three candidates fail, the method returns and the
                        // last element of Path shows whether EndPoint was reached.
                        if (NextVal != 0)
                        {
                            Path.Add(NextVal);
                            FindPathTmp(NextVal, EndPoint, Path);
                            return;
                        }
                    }
                }
                // The side candidates are tried in the same way, NextPoint1 first and then
                // NextPoint2, and only when the preferred step was rejected.
                if (NextPoint1 > 10000)
                {
                    NextColumn = NextPoint1 % 10000 - 1;
                    NextRow = NextPoint1 / 10000 - 1;
                    if (NextColumn > -1 && NextRow > -1 && NextColumn < MapWidth && NextRow < MapHeight && MapArr[NextRow, NextColumn] == 1)
                    {
                        NextVal = (NextRow + 1) * 10000 + NextColumn + 1;
                        for (int i = 0; i < Path.Count; i++)//目标点正确后对路径中每个点进行判断 如果出现重复则重新查找
                        {
                            if (NextVal == Path[i])
                            {
                                NextVal = 0;
                                break;
                            }
                        }
                        if (NextVal != 0)
                        {
                            Path.Add(NextVal);
                            FindPathTmp(NextVal, EndPoint, Path);
                            return;
                        }
                    }
                }
                if (NextPoint2 > 10000)
                {
                    NextColumn = NextPoint2 % 10000 - 1;
                    NextRow = NextPoint2 / 10000 - 1;
                    if (NextColumn > -1 && NextRow > -1 && NextColumn < MapWidth && NextRow < MapHeight && MapArr[NextRow, NextColumn] == 1)
                    {
                        NextVal = (NextRow + 1) * 10000 + NextColumn + 1;
                        for (int i = 0; i < Path.Count; i++)//目标点正确后对路径中每个点进行判断 如果出现重复则重新查找
                        {
                            if (NextVal == Path[i])
                            {
                                NextVal = 0;
                                break;
                            }
                        }
                        if (NextVal != 0)
                        {
                            Path.Add(NextVal);
                            FindPathTmp(NextVal, EndPoint, Path);
                            return;
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// 邻域遍历试探寻找路径 逻辑有错误 勿用
        /// </summary>
        /// <param name="StartPoint">起点 01转移到10</param>
        /// <param name="EndPoint">终点</param>
        /// <param name="Path">路径点队列</param>
        public void FindPathTmp1(int StartPoint, int EndPoint, List<int> Path)
        {
            // Computes a column from StartPoint and a row from EndPoint, then returns on every
            // branch without touching Path, so calling it has no effect.
            int BeginX = StartPoint % 10000 - 1;
            int EndY = EndPoint / 10000 - 1;

            if (StartPoint != EndPoint)
            {
                if (EndY == BeginX)
                {
                    return;
                }
            }
            return;
        }
        /// <summary>
        /// Starts empty and is filled by GetArrayFromTxt.
        /// </summary>
        private int[] obstaclePoints = new int[] { };
        ///当前任务阻塞车辆点位
        List<int> arrayOFobstacles = new List<int>();
        /// <summary>
        /// Each line of the file must be a plain integer: int.Parse throws on a blank or
        /// non-numeric line, and File.ReadAllLines throws if the file is missing.
        /// </summary>
        public int[] GetArrayFromTxt(string path)
        {
            // This also stores the result in obstaclePoints, which Obstacle() then reads.
            return obstaclePoints = File.ReadAllLines(path).Select(int.Parse).ToArray();
        }
        public void Obstacle()
        {
            // The relative path resolves against the process working directory, and any exception
            // here escapes from the DmMap constructor.
            GetArrayFromTxt("Obstacle.txt");
            for (int i = 0; i < obstaclePoints.Length; i++)
            {
                int idX = obstaclePoints[i] % 10000;
                int idY = obstaclePoints[i] / 10000;
                // Obstacle codes must lie inside the grid (rows 1 to 20, columns 1 to 90);
                // otherwise this write throws IndexOutOfRangeException.
                MapArr[idY - 1, idX - 1] = 2;
            }
        }
        /// <summary>
        /// 锁定点位
        /// </summary>
        /// <param name="list">点位集合</param>
        public void LockPoint(List<int> list)
        {
            // Sets each listed cell to 0 so FindPathTmp no longer steps on it. This changes MapArr
            // only, and among the shown methods only SetPoint can set a cell back to 1.
            for (int i = 0; i < list.Count; i++)
            {
                int idX = list[i] % 10000;
                int idY = list[i] / 10000;
                MapArr[idY - 1, idX - 1] = 0;
            }
        }
    }
}
