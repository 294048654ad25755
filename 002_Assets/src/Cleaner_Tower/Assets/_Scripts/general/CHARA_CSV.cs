// tableProd の列番号
public enum CHARA_CSV
{
    /// <summary>
    /// Members take the default values 0 to 8, so reordering them shifts every column index.
    /// </summary>
    ID,
    NAME,
    COST,
    COST_GROWTH,
    DEFAULT_LEVEL,
    OPEN_FLOOR,
    MAX_LEVEL,
    TITLE,
    DETAIL,
}
