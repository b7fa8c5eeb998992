/*
 * Signs data with an RSA private key read from an XML file under the Assets folder, and verifies
 * signatures with a public key read from StreamingAssets. Both use SHA-256 with PKCS#1 v1.5
 * padding and base64 for the signature text, so the output of GenerateSignature is the input
 * VerifySignature expects. Each call reads its key file again and throws if the file is missing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public static class RSAHelper
{
    private static string PrivateKeyPath
    {
        get
        {
            return Path.Combine(Application.dataPath, "ELLEVIK_View3D/Core/Scripts/Security//RSAKeys/privateKey.xml");
        }
    }

    private static string PublicKeyPath
    {
        get
        {
            return Path.Combine(
                Application.streamingAssetsPath,
                "Keys/publicKey.xml"
            );
        }
    }


    public static string GenerateSignature(byte[] data)
    {
        if (!File.Exists(PrivateKeyPath))
        {
            throw new Exception("PRIVATE KEY não encontrada.");
        }

        string privateKeyXml =
            File.ReadAllText(PrivateKeyPath);

        using (RSA rsa = RSA.Create())
        {
            rsa.FromXmlString(privateKeyXml);

            byte[] signature =
                rsa.SignData(
                    data,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1
                );

            return Convert.ToBase64String(signature);
        }
    }

    /// <summary>
    /// Returns false for a signature that does not match; a string that is not valid base64 makes
    /// Convert.FromBase64String throw instead.
    /// </summary>
    public static bool VerifySignature(
        byte[] data,
        string signatureBase64)
    {
        if (!File.Exists(PublicKeyPath))
        {
            throw new Exception(
                "PUBLIC KEY não encontrada."
            );
        }

        string publicKeyXml =
            File.ReadAllText(PublicKeyPath);

        using (RSA rsa = RSA.Create())
        {
            rsa.FromXmlString(publicKeyXml);

            byte[] signature =
                Convert.FromBase64String(
                    signatureBase64
                );

            bool valid =
                rsa.VerifyData(
                    data,
                    signature,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1
                );

            return valid;
        }
    }
}
