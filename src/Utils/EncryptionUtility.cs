using System.Security.Cryptography;
using System.Text;
using Com.Brimedor.Domains.Models.Request;
using Newtonsoft.Json;

namespace Com.Brimedor.Utils;

/// <summary>
/// Opens the encrypted sign-in payload: AES (CBC, PKCS7) with the settings' key, Iv and Token in
/// Base64, the plain text being the JSON of the carried object.
/// </summary>
public class EncryptionUtility
{
    private readonly byte[] _key;

    public EncryptionUtility(string key)
    {
        _key = Encoding.UTF8.GetBytes(key);
    }

    public T Decrypt<T>(EncryptedData data)
    {
        using var aes = Aes.Create();
        aes.Key = _key;
        var plain = aes.DecryptCbc(Convert.FromBase64String(data.Token), Convert.FromBase64String(data.Iv));
        return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(plain));
    }
}
