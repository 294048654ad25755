// tableItem の列番号
public enum ITEM_CSV
{
    ID,
    NAME,
    DEFAULT_LEVEL,
}
