namespace AgvServer
{
    /// <summary>
    /// 指令包基类
    /// </summary>
    internal abstract class CommandBase
    {
        /// <summary>
        /// 包类型
        /// </summary>
        public byte PkgType;
        /// <summary>
        /// 包长度
        /// </summary>
        public byte PkgLen;
        public abstract byte[] Pack();
        public abstract void Unpack(byte[] data);
    }
}
