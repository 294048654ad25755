//--ServerManagerの鍵とIVでRijndael(256bit)暗号化する
public static class AES
{
    public static string EncryptRJ256(string text)
    {
        // Uses ServerManager's shared static sKey and sIV and adds no key handling of its own.
        return ServerManager.EncryptRJ256(ServerManager.sKey, ServerManager.sIV, text);
    }
}
