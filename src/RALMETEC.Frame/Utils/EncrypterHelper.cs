/*
 * Turns a password into request parameters with hybrid encryption, and keeps saved passwords with
 * ASP.NET Core Data Protection. Each EncryptDic call creates its own AES key and IV and encrypts
 * the UTF-8 password with them. It then encrypts the key followed by the IV with the RSA public
 * key from LocalEnv.ConfInfo, so only the holder of the matching private key can recover the
 * password.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.DataProtection;

namespace RALMETEC.Frame.Utils;

/// <summary>
///     密码加密：登录时密码以 AES 加密后发送，记住密码时以本机当前用户的数据保护密钥保存
/// </summary>
public class EncrypterHelper
{
    /// <summary>
    ///     登录用的加密参数：param1 为 AES-CBC 密文，param2 为以服务器公钥（LoginPublicKey，RSA-OAEP-SHA256）加密的 32 字节密钥加 16 字节向量，均为 Base64
    /// </summary>
    public static Dictionary<string, object> getEncryptDic(string password)
    {
        return EncryptDic(password, string.Empty);
    }

    /// <summary>
    ///     修改密码用的加密参数：oldparam1、oldparam2、newparam1、newparam2
    /// </summary>
    public static Dictionary<string, object> GetEncryptDic(string oldPassword, string newPassword)
    {
        // The "new" and "old" prefixes keep the two sets of keys apart, so Add never meets a
        // duplicate key.
        var dic = EncryptDic(newPassword, "new");
        foreach (var item in EncryptDic(oldPassword, "old"))
        {
            dic.Add(item.Key, item.Value);
        }

        return dic;
    }

    private static Dictionary<string, object> EncryptDic(string password, string prefix)
    {
        // Each call gets a fresh random key and IV, so encrypting the same password twice gives
        // different param1 and param2 values.
        using var aes = Aes.Create();
        using var rsa = RSA.Create();
        // The setting must be Base64 of a DER SubjectPublicKeyInfo; otherwise this line throws and
        // no parameters are returned.
        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(LocalEnv.ConfInfo.LoginPublicKey), out _);
        return new Dictionary<string, object>
        {
            { prefix + "param1", Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(password), aes.IV)) },
            { prefix + "param2", Convert.ToBase64String(rsa.Encrypt(aes.Key.Concat(aes.IV).ToArray(), RSAEncryptionPadding.OaepSHA256)) }
        };
    }

    /// <summary>
    ///     以本机当前用户的数据保护密钥加密，key（用户名）为用途
    /// </summary>
    public static string Encrypt(string text, string key)
    {
        return DataProtectionProvider.Create("RALMETEC.Frame").CreateProtector(key).Protect(text);
    }

    /// <summary>
    ///     以本机当前用户的数据保护密钥解密，key（用户名）为用途；别的用户或别的机器加密的解不开，返回 null
    /// </summary>
    public static string Decrypt(string text, string key)
    {
        try
        {
            return DataProtectionProvider.Create("RALMETEC.Frame").CreateProtector(key).Unprotect(text);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}
