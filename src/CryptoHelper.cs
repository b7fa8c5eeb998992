/*
 * Packs a project file into an encrypted container and unpacks it again. EncryptProjectFile
 * computes a SHA-256 hex digest and an RSA signature (through RSAHelper) over the plain bytes,
 * then AES-encrypts them. It writes the header, the digest, the signature plus separator, and
 * finally the IV and ciphertext. DecryptProjectFile reads that layout back in the same order and
 * decrypts. It writes the output only when both the recomputed digest and the signature match the
 * decrypted bytes. Both directions derive the AES key from the same constant string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class CryptoHelper
{
    private const string SECRET_KEY =
    "<AES_SECRET_KEY>";

    /// <summary>
    /// Written as the first bytes of every container; the reader takes HEADER.Length bytes back,
    /// which equals the byte count because every character here is one byte in UTF-8.
    /// </summary>
    private const string HEADER =
    "LTSVIEW3D";

    /// <summary>
    /// Marks where the variable-length signature ends and the ciphertext begins; it adds 17 bytes
    /// to the container.
    /// </summary>
    private const string SIGNATURE_SEPARATOR =
    "::SIGNATURE_END::";

    /// <summary>
    /// Hashes the constant to exactly 32 bytes, which Aes uses as a 256-bit key; every call yields
    /// the same key.
    /// </summary>
    private static byte[] GetKey()
    {
        using(SHA256 sha256 = SHA256.Create())
        {
            return sha256.ComputeHash(
                Encoding.UTF8.GetBytes(SECRET_KEY)
            );
        }
    }

    /// <summary>
    /// Hash and signature are taken over the plain bytes, so the reader has to decrypt before it
    /// can verify either one.
    /// </summary>
    public static void EncryptProjectFile(
        string inputPath,
        string outputPath)
    {
        byte[] originalData =
        File.ReadAllBytes(inputPath);

        string hash =
        GenerateSHA256(originalData);

        string signature =
        RSAHelper.GenerateSignature(originalData);

        byte[] encrypted =
        EncryptBytes(originalData);

        using(FileStream fs =
        new FileStream(outputPath, FileMode.Create))
        {
            byte[] headerBytes =
            Encoding.UTF8.GetBytes(HEADER);

            fs.Write(
                headerBytes,
                0,
                headerBytes.Length);

            // SHA256 fixo:
            // 64 chars

            byte[] hashBytes =
            Encoding.UTF8.GetBytes(hash);

            // The reader looks for the digest right after the header, so nothing may be written
            // between these two fields.
            fs.Write(
                hashBytes,
                0,
                hashBytes.Length);

            // ASSINATURA + SEPARADOR

            string signatureWithSeparator =
            signature +
            SIGNATURE_SEPARATOR;

            // The reader splits on the first occurrence of the separator, so the signature text
            // must not contain it.
            byte[] signatureBytes =
            Encoding.UTF8.GetBytes(
                signatureWithSeparator);

            fs.Write(
                signatureBytes,
                0,
                signatureBytes.Length);

            // The ciphertext is written last with no length field; the reader takes everything
            // from after the separator to the end of the file.
            fs.Write(
                encrypted,
                0,
                encrypted.Length);
        }
    }

    public static void DecryptProjectFile(
        string inputPath,
        string outputPath)
    {
        // Every failure in this block, including the specific messages thrown below, reaches the
        // caller as the one exception from the catch. The output file is written only after both
        // checks pass.
        try
        {
            byte[] fileBytes =
            File.ReadAllBytes(inputPath);

            // Worked layout: the 9 header bytes put the digest at bytes 9 to 72 and the signature
            // start at 73. A 10-character signature then puts the ciphertext at 73 + 10 + 17 =
            // 100.
            int offset = HEADER.Length;

            // Valida header
            string fileHeader =
            Encoding.UTF8.GetString(
                fileBytes,
                0,
                offset);

            if(fileHeader != HEADER)
            {
                throw new Exception(
                    "Formato inválido.");
            }

            // SHA256 fixo

            int hashSize = 64;

            string originalHash =
            Encoding.UTF8.GetString(
                fileBytes,
                offset,
                hashSize);

            offset += hashSize;

            // Ler assinatura + dados

            string remaining =
            Encoding.UTF8.GetString(
                fileBytes,
                offset,
                fileBytes.Length - offset);

            // Ordinal: the ciphertext after the separator decodes to arbitrary characters, and a
            // culture-aware search misses the separator when the first of them is a combining mark.
            int separatorIndex =
            remaining.IndexOf(
                SIGNATURE_SEPARATOR,
                StringComparison.Ordinal);

            if(separatorIndex < 0)
            {
                throw new Exception(
                    "Assinatura inválida.");
            }

            string signature =
            remaining.Substring(
                0,
                separatorIndex);

            // separatorIndex is a character position in the decoded text but is used here as a
            // byte offset. The two agree only while everything before the separator is one-byte
            // text.
            int encryptedStart =
            offset +
            separatorIndex +
            SIGNATURE_SEPARATOR.Length;

            // A separator at the very end of the file leaves no ciphertext, and this check rejects
            // that case.
            if(encryptedStart >=
            fileBytes.Length)
            {
                throw new Exception(
                    "Dados criptografados inválidos.");
            }

            byte[] encryptedData =
            new byte[
                fileBytes.Length -
                encryptedStart];

            Array.Copy(
                fileBytes,
                encryptedStart,
                encryptedData,
                0,
                encryptedData.Length);

            // A wrong key or altered ciphertext normally fails here on the PKCS7 padding check.
            byte[] decrypted =
            DecryptBytes(encryptedData);

            // Verifica SHA256

            string currentHash =
            GenerateSHA256(decrypted);

            // This is an exact, case-sensitive comparison; it holds because both digests come from
            // GenerateSHA256, which emits lowercase hex.
            if(currentHash != originalHash)
            {
                throw new Exception(
                    "Projeto corrompido.");
            }

            // Verifica assinatura RSA

            bool validSignature =
            RSAHelper.VerifySignature(
                decrypted,
                signature);

            if(!validSignature)
            {
                throw new Exception(
                    "Projeto não assinado pela ELLEVIK-Soluções.");
            }

            File.WriteAllBytes(
                outputPath,
                decrypted);
        }
        catch
        {
            throw new Exception(
                "Projeto corrompido ou adulterado.");
        }
    }

    /// <summary>
    /// Returns 16 IV bytes followed by the ciphertext, padded with PKCS7 to the next multiple of
    /// 16. So 20 input bytes give 16 + 32 = 48, and 16 input bytes also give 48 because a full
    /// padding block is added.
    /// </summary>
    public static byte[] EncryptBytes(
        byte[] data)
    {
        byte[] key =
        GetKey();

        using(Aes aes = Aes.Create())
        {
            aes.Key = key;

            // The IV is always 16 bytes, the AES block size, so generating it before the mode is
            // set does not affect it.
            aes.GenerateIV();

            aes.Mode =
            CipherMode.CBC;

            aes.Padding =
            PaddingMode.PKCS7;

            using(MemoryStream ms =
            new MemoryStream())
            {
                ms.Write(
                    aes.IV,
                    0,
                    aes.IV.Length);

                using(CryptoStream cs =
                new CryptoStream(
                    ms,
                    aes.CreateEncryptor(),
                    CryptoStreamMode.Write))
                {
                    cs.Write(
                        data,
                        0,
                        data.Length);

                    cs.FlushFinalBlock();
                }

                // ToArray still works after disposing the CryptoStream has closed ms.
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// Expects the layout EncryptBytes produces: the first 16 bytes are the IV and the rest is
    /// ciphertext. Input shorter than 16 bytes makes Array.Copy throw.
    /// </summary>
    public static byte[] DecryptBytes(
        byte[] encryptedData)
    {
        byte[] key =
        GetKey();

        using(Aes aes = Aes.Create())
        {
            aes.Key = key;

            aes.Mode =
            CipherMode.CBC;

            aes.Padding =
            PaddingMode.PKCS7;

            byte[] iv =
            new byte[16];

            Array.Copy(
                encryptedData,
                0,
                iv,
                0,
                iv.Length);

            aes.IV = iv;

            using(MemoryStream output =
            new MemoryStream())
            using(CryptoStream cs =
            new CryptoStream(
                new MemoryStream(
                    encryptedData,
                    16,
                    encryptedData.Length - 16),
                aes.CreateDecryptor(),
                CryptoStreamMode.Read))
            {
                // Reading the stream to the end removes the PKCS7 padding, so the result has the
                // original length.
                cs.CopyTo(output);

                return output.ToArray();
            }
        }
    }

    /// <summary>
    /// Returns two lowercase hex characters per hash byte, 64 in all; for example, a byte of 10
    /// becomes "0a".
    /// </summary>
    public static string GenerateSHA256(
        byte[] data)
    {
        using(SHA256 sha =
        SHA256.Create())
        {
            byte[] hash =
            sha.ComputeHash(data);

            StringBuilder builder =
            new StringBuilder();

            foreach(byte b in hash)
            {
                builder.Append(
                    b.ToString("x2"));
            }

            return builder.ToString();
        }
    }
}
