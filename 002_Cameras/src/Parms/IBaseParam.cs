namespace Cameras.Parms
{
    /// <summary>
    /// 相机参数
    /// </summary>
    public interface IBaseParam
    {
        EnumParamType ParamType { get; }
    }
}
