namespace SolvaTra.Common.Win32.WinCrypt
{
    /// <summary>
    /// HP_HASHVAL finalizes the hash. Query HP_HASHSIZE first to size the buffer, since after the
    /// value is read, further data needs a new hash object.
    /// </summary>
    internal enum HashParameters
    {
        /// <summary>
        /// Retrieves the ALG_ID of the hash algorithm of the hash. The pbData parameter points to an ALG_ID data type.
        /// </summary>
        HP_ALGID = 0x0001,
        /// <summary>
        /// Retrieves the hash value of a completed hash object. 
        /// The pbData parameter points to an array of bytes that the hash value is copied to. 
        /// The length of the hash value is contained in the hash size parameter, which can be retrieved with CryptGetHashParam.
        /// The parameter can be retrieved only once, after which the hash object is finalized and becomes unable to accept more data.
        /// After pbData has been obtained, it is possible to perform additional hash operations, 
        /// but they must be performed on a new hash object.
        /// </summary>
        HP_HASHVAL = 0x0002,
        /// <summary>
        /// Retrieves the length, in bytes, of the hash. The pbData parameter points to a DWORD value. 
        /// This value is the number of bytes of the hash value that are retrieved by a call to CryptGetHashParam with the HP_HASHVAL flag set in the dwParam parameter.
        /// </summary>
        HP_HASHSIZE = 0x0004
    }

    /// <summary>
    /// The class occupies bits 13-15 of an algorithm id. For example, ALG_CLASS_HASH is 4 &lt;&lt;
    /// 13 = 0x8000, and ALG_CLASS_ALL = 0xE000 masks the whole field.
    /// </summary>
    internal enum CryptAlgClass : uint
    {
        /// <summary>
        /// Unknown algorithm.
        /// </summary>
        ALG_CLASS_ANY = 0,
        /// <summary>
        /// Signature algorithm.
        /// </summary>
        ALG_CLASS_SIGNATURE = (1 << 13),
        /// <summary>
        /// Public-key encryption (key exchange) algorithm.
        /// </summary>
        ALG_CLASS_MSG_ENCRYPT = (2 << 13),
        /// <summary>
        /// Symmetric encryption algorithm.
        /// </summary>
        ALG_CLASS_DATA_ENCRYPT = (3 << 13),
        /// <summary>
        /// Hashing or checksum algorithm.
        /// </summary>
        ALG_CLASS_HASH = (4 << 13),
        /// <summary>
        /// Key exchange algorithm.
        /// </summary>
        ALG_CLASS_KEY_EXCHANGE = (5 << 13),
        /// <summary>
        /// All algorithm classes.
        /// </summary>
        ALG_CLASS_ALL = (7 << 13)
    }

    /// <summary>
    /// The type occupies bits 9-12. For example, ALG_TYPE_BLOCK is 3 &lt;&lt; 9 = 0x600 and
    /// ALG_TYPE_STREAM is 4 &lt;&lt; 9 = 0x800.
    /// </summary>
    internal enum CryptAlgType : uint
    {
        ALG_TYPE_ANY = (0),
        ALG_TYPE_DSS = (1 << 9),
        ALG_TYPE_RSA = (2 << 9),
        ALG_TYPE_BLOCK = (3 << 9),
        ALG_TYPE_STREAM = (4 << 9),
        ALG_TYPE_DH = (5 << 9),
        ALG_TYPE_SECURECHANNEL = (6 << 9),
    }

    /// <summary>
    /// Sub-ids fill the low bits and are only unique within one class and type, which is why many
    /// names share a value. Enum.ToString on these values may return any of the matching names.
    /// </summary>
    internal enum CryptAlgSID : uint
    {
        // Generic sub-ids
        ALG_SID_ANY = (0),

        // Some RSA sub-ids
        ALG_SID_RSA_ANY = 0,
        ALG_SID_RSA_PKCS = 1,
        ALG_SID_RSA_MSATWORK = 2,
        ALG_SID_RSA_ENTRUST = 3,
        ALG_SID_RSA_PGP = 4,

        // Some DSS sub-ids
        ALG_SID_DSS_ANY = 0,
        ALG_SID_DSS_PKCS = 1,
        ALG_SID_DSS_DMS = 2,
        ALG_SID_ECDSA = 3,

        // Block cipher sub ids
        // DES sub_ids
        ALG_SID_DES = 1,
        ALG_SID_3DES = 3,
        ALG_SID_DESX = 4,
        ALG_SID_IDEA = 5,
        ALG_SID_CAST = 6,
        ALG_SID_SAFERSK64 = 7,
        ALG_SID_SAFERSK128 = 8,
        ALG_SID_3DES_112 = 9,
        ALG_SID_CYLINK_MEK = 12,
        ALG_SID_RC5 = 13,
        ALG_SID_AES_128 = 14,
        ALG_SID_AES_192 = 15,
        ALG_SID_AES_256 = 16,
        ALG_SID_AES = 17,

        // Fortezza sub-ids
        ALG_SID_SKIPJACK = 10,
        ALG_SID_TEK = 11,

        // KP_MODE
        ALG_SID_RC2 = 2,
        ALG_SID_RC4 = 1,
        ALG_SID_SEAL = 2,

        // Diffie-Hellman sub-ids
        ALG_SID_DH_SANDF = 1,
        ALG_SID_DH_EPHEM = 2,
        ALG_SID_AGREED_KEY_ANY = 3,
        ALG_SID_KEA = 4,
        ALG_SID_ECDH = 5,

        // Hash sub ids
        ALG_SID_MD2 = 1,
        ALG_SID_MD4 = 2,
        ALG_SID_MD5 = 3,
        ALG_SID_SHA = 4,
        ALG_SID_SHA1 = 4,
        ALG_SID_MAC = 5,
        ALG_SID_RIPEMD = 6,
        ALG_SID_RIPEMD160 = 7,
        ALG_SID_SSL3SHAMD5 = 8,
        ALG_SID_HMAC = 9,
        ALG_SID_TLS1PRF = 10,
        ALG_SID_HASH_REPLACE_OWF = 11,
        ALG_SID_SHA_256 = 12,
        ALG_SID_SHA_384 = 13,
        ALG_SID_SHA_512 = 14,

        // secure channel sub ids
        ALG_SID_SSL3_MASTER = 1,
        ALG_SID_SCHANNEL_MASTER_HASH = 2,
        ALG_SID_SCHANNEL_MAC_KEY = 3,
        ALG_SID_PCT1_MASTER = 4,
        ALG_SID_SSL2_MASTER = 5,
        ALG_SID_TLS1_MASTER = 6,
        ALG_SID_SCHANNEL_ENC_KEY = 7,

        // misc ECC sub ids
        ALG_SID_ECMQV = 1,
    }

    /// <summary>
    /// Each id is class | type | sub-id. For example, CALG_MD5 is 0x8000 | 0 | 3 = 0x8003, and
    /// CALG_AES_256 is 0x6000 | 0x600 | 16 = 0x6610.
    /// </summary>
    internal enum CryptAlg : uint
    {
        // Basic Algs
        // Algo Values = ALG_CLASS_NAME | ALG_CLASS_NAME_BYTYPE | ALG_type | sub_id
        CALG_MD2 = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_MD2),
        CALG_MD4 = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_MD4),
        CALG_MD5 = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_MD5),
        CALG_SHA = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_SHA),
        /// <summary>
        /// CALG_SHA and CALG_SHA1 have the same value, 0x8004, so they are interchangeable.
        /// </summary>
        CALG_SHA1 = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_SHA),
        CALG_MAC = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_MAC),

        /// <summary>
        /// RSA public-key signature operations.
        /// </summary>
        CALG_RSA_SIGN = ((uint)CryptAlgClass.ALG_CLASS_SIGNATURE | (uint)CryptAlgType.ALG_TYPE_RSA | (uint)CryptAlgSID.ALG_SID_RSA_ANY),
        /// <summary>
        /// Windows 95 DSS public-key signature operations.
        /// </summary>
        CALG_DSS_SIGN = ((uint)CryptAlgClass.ALG_CLASS_SIGNATURE | (uint)CryptAlgType.ALG_TYPE_DSS | (uint)CryptAlgSID.ALG_SID_DSS_ANY),
        /// <summary>
        /// No signatures.
        /// </summary>
        CALG_NO_SIGN = ((uint)CryptAlgClass.ALG_CLASS_SIGNATURE | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_ANY),
        /// <summary>
        /// RSA public-key key-exchange operations.
        /// </summary>
        CALG_RSA_KEYX = ((uint)CryptAlgClass.ALG_CLASS_KEY_EXCHANGE | (uint)CryptAlgType.ALG_TYPE_RSA | (uint)CryptAlgSID.ALG_SID_RSA_ANY),
        /// <summary>
        /// CALG_DES is 0x6000 | 0x600 | 1 = 0x6601. The block cipher ids differ only in the sub-id.
        /// </summary>
        CALG_DES = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_DES),
        CALG_3DES_112 = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_3DES_112),
        CALG_3DES = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_3DES),
        /// <summary>
        /// DESX algorithm.
        /// </summary>
        CALG_DESX = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_DESX),
        /// <summary>
        /// RC2 block encryption algorithm.
        /// </summary>
        CALG_RC2 = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_RC2),
        /// <summary>
        /// RC4 stream encryption algorithm.
        /// </summary>
        CALG_RC4 = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_STREAM | (uint)CryptAlgSID.ALG_SID_RC4),
        CALG_SEAL = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_STREAM | (uint)CryptAlgSID.ALG_SID_SEAL),
        CALG_DH_SF = ((uint)CryptAlgClass.ALG_CLASS_KEY_EXCHANGE | (uint)CryptAlgType.ALG_TYPE_DH | (uint)CryptAlgSID.ALG_SID_DH_SANDF),
        CALG_DH_EPHEM = ((uint)CryptAlgClass.ALG_CLASS_KEY_EXCHANGE | (uint)CryptAlgType.ALG_TYPE_DH | (uint)CryptAlgSID.ALG_SID_DH_EPHEM),
        CALG_AGREEDKEY_ANY = ((uint)CryptAlgClass.ALG_CLASS_KEY_EXCHANGE | (uint)CryptAlgType.ALG_TYPE_DH | (uint)CryptAlgSID.ALG_SID_AGREED_KEY_ANY),
        CALG_KEA_KEYX = ((uint)CryptAlgClass.ALG_CLASS_KEY_EXCHANGE | (uint)CryptAlgType.ALG_TYPE_DH | (uint)CryptAlgSID.ALG_SID_KEA),
        /// <summary>
        /// This id reuses the MD5 sub-id under the key exchange class: 0xA000 | 0 | 3 = 0xA003.
        /// </summary>
        CALG_HUGHES_MD5 = ((uint)CryptAlgClass.ALG_CLASS_KEY_EXCHANGE | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_MD5),
        CALG_SKIPJACK = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_SKIPJACK),
        CALG_TEK = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_TEK),
        CALG_CYLINK_MEK = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_CYLINK_MEK),
        CALG_SSL3_SHAMD5 = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_SSL3SHAMD5),
        CALG_SSL3_MASTER = ((uint)CryptAlgClass.ALG_CLASS_MSG_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_SECURECHANNEL | (uint)CryptAlgSID.ALG_SID_SSL3_MASTER),
        CALG_SCHANNEL_MASTER_HASH = ((uint)CryptAlgClass.ALG_CLASS_MSG_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_SECURECHANNEL | (uint)CryptAlgSID.ALG_SID_SCHANNEL_MASTER_HASH),
        CALG_SCHANNEL_MAC_KEY = ((uint)CryptAlgClass.ALG_CLASS_MSG_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_SECURECHANNEL | (uint)CryptAlgSID.ALG_SID_SCHANNEL_MAC_KEY),
        /// <summary>
        /// The type field here ORs SECURECHANNEL (6 &lt;&lt; 9) with STREAM (4 &lt;&lt; 9). Since 6
        /// | 4 = 6, the result is 0x4000 | 0xC00 | 7 = 0x4C07, the same as if STREAM were omitted.
        /// </summary>
        CALG_SCHANNEL_ENC_KEY = ((uint)CryptAlgClass.ALG_CLASS_MSG_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_SECURECHANNEL | (uint)CryptAlgType.ALG_TYPE_STREAM | (uint)CryptAlgSID.ALG_SID_SCHANNEL_ENC_KEY),
        CALG_PCT1_MASTER = ((uint)CryptAlgClass.ALG_CLASS_MSG_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_SECURECHANNEL | (uint)CryptAlgSID.ALG_SID_PCT1_MASTER),
        CALG_SSL2_MASTER = ((uint)CryptAlgClass.ALG_CLASS_MSG_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_SECURECHANNEL | (uint)CryptAlgSID.ALG_SID_SSL2_MASTER),
        CALG_TLS1_MASTER = ((uint)CryptAlgClass.ALG_CLASS_MSG_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_SECURECHANNEL | (uint)CryptAlgSID.ALG_SID_TLS1_MASTER),
        CALG_RC5 = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_RC5),

        CALG_HMAC = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_HMAC),
        CALG_TLS1PRF = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_TLS1PRF),
        CALG_HASH_REPLACE_OWF = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_HASH_REPLACE_OWF),

        // AES
        CALG_AES_128 = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_AES_128),
        CALG_AES_192 = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_AES_192),
        CALG_AES_256 = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_AES_256),
        CALG_AES = ((uint)CryptAlgClass.ALG_CLASS_DATA_ENCRYPT | (uint)CryptAlgType.ALG_TYPE_BLOCK | (uint)CryptAlgSID.ALG_SID_AES),

        // SHA512,
        CALG_SHA_256 = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_SHA_256),
        CALG_SHA_384 = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_SHA_384),
        CALG_SHA_512 = ((uint)CryptAlgClass.ALG_CLASS_HASH | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_SHA_512),

        // ECDH,
        CALG_ECDH = ((uint)CryptAlgClass.ALG_CLASS_KEY_EXCHANGE | (uint)CryptAlgType.ALG_TYPE_DH | (uint)CryptAlgSID.ALG_SID_ECDH),

        // ECMQV,
        CALG_ECMQV = ((uint)CryptAlgClass.ALG_CLASS_KEY_EXCHANGE | (uint)CryptAlgType.ALG_TYPE_ANY | (uint)CryptAlgSID.ALG_SID_ECMQV),

        // ECDSA,
        CALG_ECDSA = ((uint)CryptAlgClass.ALG_CLASS_SIGNATURE | (uint)CryptAlgType.ALG_TYPE_DSS | (uint)CryptAlgSID.ALG_SID_ECDSA),
    }
}
