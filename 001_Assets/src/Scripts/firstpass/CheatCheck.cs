/*
 * Provides a singleton component that survives scene loads and carries a string-keyed DataBind
 * store of shared system values. The first instance to wake keeps itself, and any later copy
 * destroys its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;

//--SYSTEM共通変数用
public class DataBind
{
    Dictionary<string, object> dataBind = new Dictionary<string, object>();
    public object this[string key]
    {
        // Unlike GetWithBool, reading a key that was never set throws KeyNotFoundException.
        get { return dataBind[key]; }
        set
        {
            if (dataBind.ContainsKey(key))
                dataBind[key] = value;
            else
                dataBind.Add(key, value);
        }
    }

    public void Remove(string key)
    {
        dataBind.Remove(key);
    }

    public bool GetWithBool(string key)
    {
        if (dataBind.ContainsKey(key))
        {
            // A missing key yields false, but a stored value that is not a bool throws
            // InvalidCastException here.
            return (bool)dataBind[key];
        }
        return false;
    }
}

public class CheatCheck : MonoBehaviour
{

    //--QA ControlのOBJECT
    public const string OBJECT_NAME = "SystemManager";

    public DataBind bind = new DataBind();

    //--Singleton
    public static CheatCheck instance = null;

    //--Awake
    void Awake()
    {
        //--既にデータが存在してれば破棄
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        //--DontDestroyOnLoad指定でScene変更後にも消えない
        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }
}
