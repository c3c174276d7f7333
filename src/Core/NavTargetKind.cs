/*
 * Lists target kinds with None first, so a default value means no target.
 */
namespace EveNavD.Core
{
    /// <summary>
    /// 空间指针目标类型；None 表示无目标。
    /// </summary>
    public enum NavTargetKind
    {
        None,
        Star,
        Planet,
        Hive,
    }
}
