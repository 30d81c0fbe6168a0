/*
 * Stand-in for the native SKF library (GM/T 0016) of an SM2 USB key, as Sign/UKey/SKF_Map.cs
 * (SKFAPI20044.dll) and Sign/LoginKey/SKF_Map.cs (mtoken_gm3000.dll) import it. It is not a
 * device: it keeps a key's state in the folder that the environment variable SKF_STUB_DIR names,
 * and does the SM2, SM3 and SM4 work with OpenSSL's libcrypto.
 *
 * State: SKF_STUB_DIR/<device>/ holds the files label and serial and one folder per application.
 * An application folder holds userpin, adminpin, userretries, adminretries and maxretries (text),
 * containers/<name>/ with sign.key and enc.key (the private key d, 32 bytes) and sign.cer and
 * enc.cer (DER), and files/<name> with rights/<name> ("read write"). Names are listed in sorted
 * order, so the first device, application or container is the first by name.
 *
 * Structs follow Sign/UKey/Struct.cs, BOOL is a 4-byte int. Handles point at records that say what
 * they are; a closed handle stays invalid.
 */
#include <dirent.h>
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/bn.h>
#include <openssl/ec.h>
#include <openssl/evp.h>
#include <openssl/obj_mac.h>
#include <openssl/rand.h>

typedef uint32_t ULONG;
typedef int BOOL;

#define SAR_OK 0x00000000
#define SAR_FAIL 0x0A000001
#define SAR_NOTSUPPORTYETERR 0x0A000003
#define SAR_FILEERR 0x0A000004
#define SAR_INVALIDHANDLEERR 0x0A000005
#define SAR_INVALIDPARAMERR 0x0A000006
#define SAR_READFILEERR 0x0A000007
#define SAR_WRITEFILEERR 0x0A000008
#define SAR_NAMELENERR 0x0A000009
#define SAR_INDATALENERR 0x0A000010
#define SAR_INDATAERR 0x0A000011
#define SAR_GENRANDERR 0x0A000012
#define SAR_KEYNOTFOUNTERR 0x0A00001B
#define SAR_CERTNOTFOUNTERR 0x0A00001C
#define SAR_BUFFER_TOO_SMALL 0x0A000020
#define SAR_DEVICE_REMOVED 0x0A000023
#define SAR_PIN_INCORRECT 0x0A000024
#define SAR_PIN_LOCKED 0x0A000025
#define SAR_USER_TYPE_INVALID 0x0A00002A
#define SAR_USER_NOT_LOGGED_IN 0x0A00002D
#define SAR_APPLICATION_NOT_EXISTS 0x0A00002E
#define SAR_FILE_ALREADY_EXIST 0x0A00002F
#define SAR_FILE_NOT_EXIST 0x0A000031

#define SGD_SM4_ECB 0x00000401
#define SGD_SM2_1 0x00020100
#define SGD_SM2_3 0x00020400
#define SGD_SM3 0x00000001
#define ADMIN_TYPE 0
#define USER_TYPE 1

typedef struct { uint8_t major, minor; } VERSION;
typedef struct
{
    VERSION Version;
    char Manufacturer[64], Issuer[64], Label[32], SerialNumber[32];
    VERSION HWVersion, FirmwareVersion;
    ULONG AlgSymCap, AlgAsymCap, AlgHashCap, DevAuthAlgId, TotalSpace, FreeSpace;
} DEVINFO;
typedef struct { ULONG BitLen; uint8_t XCoordinate[64], YCoordinate[64]; } ECCPUBLICKEYBLOB;
typedef struct { ULONG BitLen; uint8_t PrivateKey[64]; } ECCPRIVATEKEYBLOB;
typedef struct { uint8_t XCoordinate[64], YCoordinate[64], HASH[32]; ULONG CipherLen; uint8_t Cipher[10240]; } ECCCIPHERBLOB;
typedef struct { uint8_t r[64], s[64]; } ECCSIGNATUREBLOB;
typedef struct
{
    ULONG Version, ulSymmAlgID, ulBits;
    uint8_t cbEncryptedPriKey[64];
    ECCPUBLICKEYBLOB PubKey;
    ECCCIPHERBLOB ECCCipherBlob;
} ENVELOPEDKEYBLOB;
typedef struct { char FileName[32]; ULONG FileSize, ReadRights, WriteRights; } FILEATTRIBUTE;

enum { DEV = 1, APP, CON, HASH };

typedef struct handle
{
    int kind;
    char path[PATH_MAX];
    struct handle *app;
    int logged_in;
    EVP_MD_CTX *md;
} handle;

static handle *get(void *h, int kind)
{
    handle *p = h;
    return p != NULL && p->kind == kind ? p : NULL;
}

static handle *new_handle(int kind, const char *path, handle *app)
{
    handle *h = calloc(1, sizeof(handle));
    h->kind = kind;
    snprintf(h->path, sizeof(h->path), "%s", path);
    h->app = app;
    return h;
}

/* A closed handle keeps its record, marked as nothing, so a later call with it is refused. */
static int close_handle(void *h, int kind)
{
    handle *p = get(h, kind);
    if (p == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    p->kind = 0;
    return SAR_OK;
}

/* ---- files of the state folder ---- */

static int bad_name(const char *name)
{
    return name == NULL || name[0] == '\0' || name[0] == '.' || strchr(name, '/') != NULL || strlen(name) > 255;
}

static void join(char *out, const char *dir, const char *sub, const char *name)
{
    snprintf(out, PATH_MAX, "%s/%s%s%s", dir, sub, name[0] && sub[0] ? "/" : "", name);
}

static uint8_t *read_all(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    if (f == NULL)
    {
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    uint8_t *data = malloc(*len + 1);
    *len = (long)fread(data, 1, *len, f);
    data[*len] = 0;
    fclose(f);
    return data;
}

static int write_all(const char *path, const void *data, long len)
{
    FILE *f = fopen(path, "wb");
    if (f == NULL)
    {
        return 0;
    }
    int ok = fwrite(data, 1, len, f) == (size_t)len;
    return fclose(f) == 0 && ok;
}

static long read_number(const char *dir, const char *name)
{
    char path[PATH_MAX];
    long len;
    join(path, dir, "", name);
    uint8_t *text = read_all(path, &len);
    long n = text ? strtol((char *)text, NULL, 10) : 0;
    free(text);
    return n;
}

static void write_number(const char *dir, const char *name, long n)
{
    char path[PATH_MAX], text[32];
    join(path, dir, "", name);
    write_all(path, text, snprintf(text, sizeof(text), "%ld", n));
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int by_name(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Lists the folders (dirs) or files in dir, sorted, NUL-separated with a closing NUL; an empty
 * list has length 0. A null buffer asks for the length only. */
static ULONG list_names(const char *dir, int dirs, uint8_t *buf, ULONG *len)
{
    char *names[1024];
    int count = 0;
    ULONG total = 0;
    DIR *d = opendir(dir);
    struct dirent *e;
    while (d != NULL && (e = readdir(d)) != NULL && count < 1024)
    {
        char path[PATH_MAX];
        join(path, dir, "", e->d_name);
        if (e->d_name[0] != '.' && is_dir(path) == dirs)
        {
            names[count++] = strdup(e->d_name);
            total += strlen(e->d_name) + 1;
        }
    }
    if (d != NULL)
    {
        closedir(d);
    }
    qsort(names, count, sizeof(char *), by_name);
    total = count ? total + 1 : 0;
    ULONG ret = SAR_OK;
    if (buf != NULL && *len < total)
    {
        ret = SAR_BUFFER_TOO_SMALL;
    }
    else if (buf != NULL)
    {
        memset(buf, 0, total);
        for (int i = 0, at = 0; i < count; at += strlen(names[i]) + 1, i++)
        {
            memcpy(buf + at, names[i], strlen(names[i]));
        }
    }
    for (int i = 0; i < count; i++)
    {
        free(names[i]);
    }
    *len = total;
    return ret;
}

/* Copies data out under the length-query rule: a null buffer asks for the length. */
static ULONG give(const uint8_t *data, ULONG n, uint8_t *buf, ULONG *len)
{
    ULONG ret = SAR_OK;
    if (buf != NULL && *len < n)
    {
        ret = SAR_BUFFER_TOO_SMALL;
    }
    else if (buf != NULL)
    {
        memcpy(buf, data, n);
    }
    *len = n;
    return ret;
}

/* ---- SM2 and SM3 ---- */

static const EC_GROUP *group(void)
{
    static EC_GROUP *g;
    if (g == NULL)
    {
        g = EC_GROUP_new_by_curve_name(NID_sm2);
    }
    return g;
}

static const BIGNUM *order(void)
{
    return EC_GROUP_get0_order(group());
}

/* Writes a number right-aligned into a 64-byte field, as HTUKeyUtil reads it. */
static void put64(uint8_t *field, const BIGNUM *v)
{
    memset(field, 0, 64);
    BN_bn2binpad(v, field + 32, 32);
}

static void point_to_blob(const EC_POINT *p, ECCPUBLICKEYBLOB *blob, BN_CTX *ctx)
{
    BIGNUM *x = BN_new(), *y = BN_new();
    EC_POINT_get_affine_coordinates(group(), p, x, y, ctx);
    blob->BitLen = 256;
    put64(blob->XCoordinate, x);
    put64(blob->YCoordinate, y);
    BN_free(x);
    BN_free(y);
}

/* The point in two 64-byte fields, or NULL when it is not on the curve. */
static EC_POINT *fields_to_point(const uint8_t *xf, const uint8_t *yf, BN_CTX *ctx)
{
    BIGNUM *x = BN_bin2bn(xf, 64, NULL), *y = BN_bin2bn(yf, 64, NULL);
    EC_POINT *p = EC_POINT_new(group());
    if (!EC_POINT_set_affine_coordinates(group(), p, x, y, ctx) || !EC_POINT_is_on_curve(group(), p, ctx))
    {
        EC_POINT_free(p);
        p = NULL;
    }
    BN_free(x);
    BN_free(y);
    return p;
}

static void sm3(const uint8_t *a, size_t alen, const uint8_t *b, size_t blen, const uint8_t *c, size_t clen, uint8_t *out)
{
    EVP_MD_CTX *md = EVP_MD_CTX_new();
    EVP_DigestInit_ex(md, EVP_sm3(), NULL);
    EVP_DigestUpdate(md, a, alen);
    EVP_DigestUpdate(md, b, blen);
    EVP_DigestUpdate(md, c, clen);
    EVP_DigestFinal_ex(md, out, NULL);
    EVP_MD_CTX_free(md);
}

/* Z = SM3(ENTL || ID || a || b || xG || yG || xA || yA), GM/T 0003.2. */
static void sm2_z(const ECCPUBLICKEYBLOB *key, const uint8_t *id, int idlen, EVP_MD_CTX *md)
{
    uint8_t buf[32 * 6];
    BIGNUM *a = BN_new(), *b = BN_new(), *gx = BN_new(), *gy = BN_new();
    EC_GROUP_get_curve(group(), NULL, a, b, NULL);
    EC_POINT_get_affine_coordinates(group(), EC_GROUP_get0_generator(group()), gx, gy, NULL);
    BN_bn2binpad(a, buf, 32);
    BN_bn2binpad(b, buf + 32, 32);
    BN_bn2binpad(gx, buf + 64, 32);
    BN_bn2binpad(gy, buf + 96, 32);
    memcpy(buf + 128, key->XCoordinate + 32, 32);
    memcpy(buf + 160, key->YCoordinate + 32, 32);
    uint8_t entl[2] = { (uint8_t)(idlen * 8 >> 8), (uint8_t)(idlen * 8) };
    uint8_t z[32];
    sm3(entl, 2, id, idlen, buf, sizeof(buf), z);
    EVP_DigestUpdate(md, z, 32);
    BN_free(a);
    BN_free(b);
    BN_free(gx);
    BN_free(gy);
}

static BIGNUM *random_below_n(void)
{
    BIGNUM *k = BN_new();
    do
    {
        BN_priv_rand_range(k, order());
    }
    while (BN_is_zero(k));
    return k;
}

/* r = (e + x1) mod n, s = ((1 + d)^-1 (k - r d)) mod n, with (x1, y1) = kG. */
static void sm2_sign(const BIGNUM *d, const uint8_t *digest, ECCSIGNATUREBLOB *sig)
{
    BN_CTX *ctx = BN_CTX_new();
    BIGNUM *e = BN_bin2bn(digest, 32, NULL), *r = BN_new(), *s = BN_new(), *x = BN_new(), *t = BN_new();
    EC_POINT *p = EC_POINT_new(group());
    for (;;)
    {
        BIGNUM *k = random_below_n();
        EC_POINT_mul(group(), p, k, NULL, NULL, ctx);
        EC_POINT_get_affine_coordinates(group(), p, x, NULL, ctx);
        BN_mod_add(r, e, x, order(), ctx);
        BN_add(t, r, k);
        if (BN_is_zero(r) || BN_cmp(t, order()) == 0)
        {
            BN_free(k);
            continue;
        }
        BN_mod_mul(t, r, d, order(), ctx);
        BN_mod_sub(s, k, t, order(), ctx);
        BN_copy(t, d);
        BN_add_word(t, 1);
        BN_mod_inverse(t, t, order(), ctx);
        BN_mod_mul(s, s, t, order(), ctx);
        BN_free(k);
        if (!BN_is_zero(s))
        {
            break;
        }
    }
    put64(sig->r, r);
    put64(sig->s, s);
    EC_POINT_free(p);
    BN_free(e);
    BN_free(r);
    BN_free(s);
    BN_free(x);
    BN_free(t);
    BN_CTX_free(ctx);
}

/* Accepts when r and s lie in [1, n-1] and (e + x1) mod n = r, (x1, y1) = sG + (r + s)P. */
static ULONG sm2_verify(const ECCPUBLICKEYBLOB *key, const uint8_t *digest, ULONG len, const uint8_t *rf, const uint8_t *sf)
{
    if (key == NULL || digest == NULL || len != 32)
    {
        return SAR_INVALIDPARAMERR;
    }
    BN_CTX *ctx = BN_CTX_new();
    EC_POINT *q = fields_to_point(key->XCoordinate, key->YCoordinate, ctx);
    BIGNUM *e = BN_bin2bn(digest, 32, NULL), *r = BN_bin2bn(rf, 64, NULL), *s = BN_bin2bn(sf, 64, NULL);
    BIGNUM *t = BN_new(), *x = BN_new();
    EC_POINT *p = EC_POINT_new(group());
    ULONG ret = SAR_FAIL;
    if (q == NULL)
    {
        ret = SAR_INVALIDPARAMERR;
    }
    else if (!BN_is_zero(r) && !BN_is_zero(s) && BN_cmp(r, order()) < 0 && BN_cmp(s, order()) < 0)
    {
        BN_mod_add(t, r, s, order(), ctx);
        if (!BN_is_zero(t) && EC_POINT_mul(group(), p, s, q, t, ctx) && !EC_POINT_is_at_infinity(group(), p))
        {
            EC_POINT_get_affine_coordinates(group(), p, x, NULL, ctx);
            BN_mod_add(t, e, x, order(), ctx);
            ret = BN_cmp(t, r) == 0 ? SAR_OK : SAR_FAIL;
        }
    }
    EC_POINT_free(q);
    EC_POINT_free(p);
    BN_free(e);
    BN_free(r);
    BN_free(s);
    BN_free(t);
    BN_free(x);
    BN_CTX_free(ctx);
    return ret;
}

/* The SM2 key derivation function over x2 || y2, GM/T 0003.4 5.4.3; 0 when it gives all zeros. */
static int sm2_kdf(const uint8_t *xy, uint8_t *out, ULONG len)
{
    int nonzero = 0;
    for (uint32_t ct = 1, at = 0; at < len; ct++, at += 32)
    {
        uint8_t c[4] = { ct >> 24, ct >> 16, ct >> 8, ct }, h[32];
        sm3(xy, 64, c, 4, NULL, 0, h);
        for (ULONG i = 0; i < 32 && at + i < len; i++)
        {
            out[at + i] = h[i];
            nonzero |= h[i];
        }
    }
    return nonzero || len == 0;
}

/* x2 || y2 of the point kP. */
static void shared_xy(const EC_POINT *p, const BIGNUM *k, uint8_t *xy, BN_CTX *ctx)
{
    EC_POINT *s = EC_POINT_new(group());
    BIGNUM *x = BN_new(), *y = BN_new();
    EC_POINT_mul(group(), s, NULL, p, k, ctx);
    EC_POINT_get_affine_coordinates(group(), s, x, y, ctx);
    BN_bn2binpad(x, xy, 32);
    BN_bn2binpad(y, xy + 32, 32);
    EC_POINT_free(s);
    BN_free(x);
    BN_free(y);
}

/* C1 = kG in X/YCoordinate, C2 = M xor KDF(x2 || y2) in Cipher, C3 = SM3(x2 || M || y2) in HASH. */
static ULONG sm2_encrypt(const ECCPUBLICKEYBLOB *key, const uint8_t *plain, ULONG len, ECCCIPHERBLOB *out)
{
    if (len > sizeof(out->Cipher))
    {
        return SAR_INDATALENERR;
    }
    BN_CTX *ctx = BN_CTX_new();
    EC_POINT *q = fields_to_point(key->XCoordinate, key->YCoordinate, ctx);
    if (q == NULL)
    {
        BN_CTX_free(ctx);
        return SAR_INVALIDPARAMERR;
    }
    EC_POINT *c1 = EC_POINT_new(group());
    uint8_t xy[64];
    BIGNUM *k;
    do
    {
        k = random_below_n();
        shared_xy(q, k, xy, ctx);
        if (!sm2_kdf(xy, out->Cipher, len))
        {
            BN_free(k);
            k = NULL;
        }
    }
    while (k == NULL);
    EC_POINT_mul(group(), c1, k, NULL, NULL, ctx);
    ECCPUBLICKEYBLOB c1blob;
    point_to_blob(c1, &c1blob, ctx);
    memcpy(out->XCoordinate, c1blob.XCoordinate, 64);
    memcpy(out->YCoordinate, c1blob.YCoordinate, 64);
    for (ULONG i = 0; i < len; i++)
    {
        out->Cipher[i] ^= plain[i];
    }
    out->CipherLen = len;
    sm3(xy, 32, plain, len, xy + 32, 32, out->HASH);
    BN_free(k);
    EC_POINT_free(q);
    EC_POINT_free(c1);
    BN_CTX_free(ctx);
    return SAR_OK;
}

static ULONG sm2_decrypt(const BIGNUM *d, const ECCCIPHERBLOB *in, uint8_t *plain)
{
    if (in->CipherLen > sizeof(in->Cipher))
    {
        return SAR_INDATALENERR;
    }
    BN_CTX *ctx = BN_CTX_new();
    EC_POINT *c1 = fields_to_point(in->XCoordinate, in->YCoordinate, ctx);
    ULONG ret = SAR_INDATAERR;
    uint8_t xy[64], u[32];
    if (c1 != NULL)
    {
        shared_xy(c1, d, xy, ctx);
        if (sm2_kdf(xy, plain, in->CipherLen))
        {
            for (ULONG i = 0; i < in->CipherLen; i++)
            {
                plain[i] ^= in->Cipher[i];
            }
            sm3(xy, 32, plain, in->CipherLen, xy + 32, 32, u);
            ret = memcmp(u, in->HASH, 32) == 0 ? SAR_OK : SAR_INDATAERR;
        }
    }
    EC_POINT_free(c1);
    BN_CTX_free(ctx);
    return ret;
}

/* The private key d kept in a container file (sign.key or enc.key), or NULL. */
static BIGNUM *load_key(handle *con, int sign)
{
    char path[PATH_MAX];
    long len;
    join(path, con->path, "", sign ? "sign.key" : "enc.key");
    uint8_t *data = read_all(path, &len);
    BIGNUM *d = data && len == 32 ? BN_bin2bn(data, 32, NULL) : NULL;
    free(data);
    return d;
}

static void public_blob(const BIGNUM *d, ECCPUBLICKEYBLOB *blob)
{
    BN_CTX *ctx = BN_CTX_new();
    EC_POINT *q = EC_POINT_new(group());
    EC_POINT_mul(group(), q, d, NULL, NULL, ctx);
    point_to_blob(q, blob, ctx);
    EC_POINT_free(q);
    BN_CTX_free(ctx);
}

static int save_key(handle *con, int sign, const BIGNUM *d)
{
    char path[PATH_MAX];
    uint8_t raw[32];
    BN_bn2binpad(d, raw, 32);
    join(path, con->path, "", sign ? "sign.key" : "enc.key");
    return write_all(path, raw, 32);
}

/* ---- devices ---- */

static const char *root(void)
{
    const char *dir = getenv("SKF_STUB_DIR");
    return dir ? dir : "";
}

ULONG SKF_EnumDev(BOOL bPresent, uint8_t *szNameList, ULONG *pulSize)
{
    return list_names(root(), 1, szNameList, pulSize);
}

ULONG SKF_ConnectDev(const char *szName, void **phDev)
{
    char path[PATH_MAX];
    if (bad_name(szName))
    {
        return SAR_INVALIDPARAMERR;
    }
    join(path, root(), "", szName);
    if (!is_dir(path))
    {
        return SAR_DEVICE_REMOVED;
    }
    *phDev = new_handle(DEV, path, NULL);
    return SAR_OK;
}

int SKF_DisConnectDev(void *hDev)
{
    return close_handle(hDev, DEV);
}

ULONG SKF_SetLabel(void *hDev, const char *szLabel)
{
    handle *dev = get(hDev, DEV);
    char path[PATH_MAX];
    if (dev == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (szLabel == NULL || strlen(szLabel) >= 32)
    {
        return SAR_INVALIDPARAMERR;
    }
    join(path, dev->path, "", "label");
    return write_all(path, szLabel, strlen(szLabel)) ? SAR_OK : SAR_WRITEFILEERR;
}

ULONG SKF_GetDevInfo(void *hDev, DEVINFO *pDevInfo)
{
    handle *dev = get(hDev, DEV);
    char path[PATH_MAX];
    long len;
    if (dev == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    memset(pDevInfo, 0, sizeof(DEVINFO));
    pDevInfo->Version.major = 1;
    strcpy(pDevInfo->Manufacturer, "SKF stand-in");
    strcpy(pDevInfo->Issuer, "SKF stand-in");
    const char *fields[2] = { "label", "serial" };
    char *targets[2] = { pDevInfo->Label, pDevInfo->SerialNumber };
    for (int i = 0; i < 2; i++)
    {
        join(path, dev->path, "", fields[i]);
        uint8_t *text = read_all(path, &len);
        if (text != NULL)
        {
            memcpy(targets[i], text, len < 32 ? len : 32);
        }
        free(text);
    }
    pDevInfo->AlgSymCap = SGD_SM4_ECB;
    pDevInfo->AlgAsymCap = SGD_SM2_1 | SGD_SM2_3;
    pDevInfo->AlgHashCap = SGD_SM3;
    return SAR_OK;
}

ULONG SKF_GenRandom(void *hDev, uint8_t *pbRandom, int ulRandomLen)
{
    if (get(hDev, DEV) == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    return ulRandomLen < 0 || RAND_bytes(pbRandom, ulRandomLen) != 1 ? SAR_GENRANDERR : SAR_OK;
}

/* ---- applications and PINs ---- */

ULONG SKF_EnumApplication(void *hDev, uint8_t *szAppName, ULONG *pulSize)
{
    handle *dev = get(hDev, DEV);
    return dev ? list_names(dev->path, 1, szAppName, pulSize) : SAR_INVALIDHANDLEERR;
}

ULONG SKF_OpenApplication(void *hDev, const char *szAppName, void **phApplication)
{
    handle *dev = get(hDev, DEV);
    char path[PATH_MAX];
    if (dev == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (bad_name(szAppName))
    {
        return SAR_INVALIDPARAMERR;
    }
    join(path, dev->path, "", szAppName);
    if (!is_dir(path))
    {
        return SAR_APPLICATION_NOT_EXISTS;
    }
    *phApplication = new_handle(APP, path, NULL);
    return SAR_OK;
}

int SKF_CloseApplication(void *hApplication)
{
    return close_handle(hApplication, APP);
}

/* Checks a PIN of the type against the stored one: a right PIN resets the retries, a wrong one
 * costs one, and none is taken once they are used up. */
static ULONG check_pin(handle *app, ULONG type, const char *pin, ULONG *retry)
{
    char path[PATH_MAX];
    long len;
    const char *who = type == ADMIN_TYPE ? "admin" : "user";
    char pinfile[16], retryfile[16];
    if (type != ADMIN_TYPE && type != USER_TYPE)
    {
        return SAR_USER_TYPE_INVALID;
    }
    snprintf(pinfile, sizeof(pinfile), "%spin", who);
    snprintf(retryfile, sizeof(retryfile), "%sretries", who);
    long left = read_number(app->path, retryfile);
    if (left <= 0)
    {
        *retry = 0;
        return SAR_PIN_LOCKED;
    }
    join(path, app->path, "", pinfile);
    uint8_t *stored = read_all(path, &len);
    int right = stored != NULL && pin != NULL && strcmp((char *)stored, pin) == 0;
    free(stored);
    left = right ? read_number(app->path, "maxretries") : left - 1;
    write_number(app->path, retryfile, left);
    *retry = (ULONG)left;
    if (right && type == USER_TYPE)
    {
        app->logged_in = 1;
    }
    return right ? SAR_OK : SAR_PIN_INCORRECT;
}

static ULONG set_pin(handle *app, const char *name, const char *pin)
{
    char path[PATH_MAX];
    join(path, app->path, "", name);
    return pin != NULL && write_all(path, pin, strlen(pin)) ? SAR_OK : SAR_WRITEFILEERR;
}

ULONG SKF_VerifyPIN(void *hApplication, ULONG ulPINType, const char *szPIN, ULONG *pulRetryCount)
{
    handle *app = get(hApplication, APP);
    return app ? check_pin(app, ulPINType, szPIN, pulRetryCount) : SAR_INVALIDHANDLEERR;
}

ULONG SKF_ChangePIN(void *hApplication, ULONG ulPINType, const char *szOldPin, const char *szNewPin, ULONG *pulRetryCount)
{
    handle *app = get(hApplication, APP);
    if (app == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    ULONG ret = check_pin(app, ulPINType, szOldPin, pulRetryCount);
    return ret != SAR_OK ? ret : set_pin(app, ulPINType == ADMIN_TYPE ? "adminpin" : "userpin", szNewPin);
}

ULONG SKF_UnblockPIN(void *hApplication, const char *szAdminPIN, const char *szNewUserPIN, ULONG *pulRetryCount)
{
    handle *app = get(hApplication, APP);
    if (app == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    ULONG ret = check_pin(app, ADMIN_TYPE, szAdminPIN, pulRetryCount);
    if (ret == SAR_OK && (ret = set_pin(app, "userpin", szNewUserPIN)) == SAR_OK)
    {
        write_number(app->path, "userretries", read_number(app->path, "maxretries"));
    }
    return ret;
}

/* ---- containers ---- */

/* Lists one folder of an application, as list_names does. */
static ULONG list_in_app(void *hApplication, const char *folder, int dirs, uint8_t *buf, ULONG *len)
{
    handle *app = get(hApplication, APP);
    char path[PATH_MAX];
    if (app == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    join(path, app->path, "", folder);
    return list_names(path, dirs, buf, len);
}

ULONG SKF_EnumContainer(void *hApplication, uint8_t *szContainerName, ULONG *pulSize)
{
    return list_in_app(hApplication, "containers", 1, szContainerName, pulSize);
}

static ULONG container(void *hApplication, const char *name, int create, void **phContainer)
{
    handle *app = get(hApplication, APP);
    char path[PATH_MAX];
    if (app == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (bad_name(name))
    {
        return SAR_INVALIDPARAMERR;
    }
    join(path, app->path, "", "containers");
    mkdir(path, 0755);
    join(path, app->path, "containers", name);
    if (create ? mkdir(path, 0755) != 0 : !is_dir(path))
    {
        return create ? SAR_FAIL : SAR_INVALIDPARAMERR;
    }
    *phContainer = new_handle(CON, path, app);
    return SAR_OK;
}

ULONG SKF_OpenContainer(void *hApplication, const char *szContainerName, void **phContainer)
{
    return container(hApplication, szContainerName, 0, phContainer);
}

ULONG SKF_CreateContainer(void *hApplication, const char *szContainerName, void **phContainer)
{
    return container(hApplication, szContainerName, 1, phContainer);
}

ULONG SKF_DeleteContainer(void *hApplication, const char *szContainerName)
{
    handle *app = get(hApplication, APP);
    char path[PATH_MAX], file[PATH_MAX];
    if (app == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (bad_name(szContainerName))
    {
        return SAR_INVALIDPARAMERR;
    }
    join(path, app->path, "containers", szContainerName);
    const char *files[4] = { "sign.key", "sign.cer", "enc.key", "enc.cer" };
    for (int i = 0; i < 4; i++)
    {
        join(file, path, "", files[i]);
        unlink(file);
    }
    return rmdir(path) == 0 ? SAR_OK : SAR_FAIL;
}

int SKF_CloseContainer(void *hContainer)
{
    return close_handle(hContainer, CON);
}

ULONG SKF_GenECCKeyPair(void *hContainer, ULONG ulAlgId, ECCPUBLICKEYBLOB *pBlob)
{
    handle *con = get(hContainer, CON);
    if (con == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (ulAlgId != SGD_SM2_1)
    {
        return SAR_NOTSUPPORTYETERR;
    }
    if (!con->app->logged_in)
    {
        return SAR_USER_NOT_LOGGED_IN;
    }
    BIGNUM *d = random_below_n();
    ULONG ret = save_key(con, 1, d) ? SAR_OK : SAR_WRITEFILEERR;
    public_blob(d, pBlob);
    BN_free(d);
    return ret;
}

ULONG SKF_ExportPublicKey(void *hContainer, BOOL bSignFlag, ECCPUBLICKEYBLOB *pbBlob, ULONG *pulBlobLen)
{
    handle *con = get(hContainer, CON);
    if (con == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    BIGNUM *d = load_key(con, bSignFlag);
    if (d == NULL)
    {
        return SAR_KEYNOTFOUNTERR;
    }
    if (pbBlob != NULL)
    {
        public_blob(d, pbBlob);
    }
    *pulBlobLen = sizeof(ECCPUBLICKEYBLOB);
    BN_free(d);
    return SAR_OK;
}

ULONG SKF_ImportCertificate(void *hContainer, BOOL bSignFlag, const uint8_t *pbCert, ULONG ulCertLen)
{
    handle *con = get(hContainer, CON);
    char path[PATH_MAX];
    if (con == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    join(path, con->path, "", bSignFlag ? "sign.cer" : "enc.cer");
    return write_all(path, pbCert, ulCertLen) ? SAR_OK : SAR_WRITEFILEERR;
}

ULONG SKF_ExportCertificate(void *hContainer, BOOL bSignFlag, uint8_t *pbCert, ULONG *pulCertLen)
{
    handle *con = get(hContainer, CON);
    char path[PATH_MAX];
    long len;
    if (con == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    join(path, con->path, "", bSignFlag ? "sign.cer" : "enc.cer");
    uint8_t *cert = read_all(path, &len);
    if (cert == NULL)
    {
        return SAR_CERTNOTFOUNTERR;
    }
    ULONG ret = give(cert, (ULONG)len, pbCert, pulCertLen);
    free(cert);
    return ret;
}

ULONG SKF_ECCSignData(void *hContainer, const uint8_t *pbData, ULONG ulDataLen, ECCSIGNATUREBLOB *pSignature)
{
    handle *con = get(hContainer, CON);
    if (con == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (!con->app->logged_in)
    {
        return SAR_USER_NOT_LOGGED_IN;
    }
    if (pbData == NULL || ulDataLen != 32)
    {
        return SAR_INDATALENERR;
    }
    BIGNUM *d = load_key(con, 1);
    if (d == NULL)
    {
        return SAR_KEYNOTFOUNTERR;
    }
    sm2_sign(d, pbData, pSignature);
    BN_free(d);
    return SAR_OK;
}

/* Opens the envelope: its SM4 key is SM2-encrypted to the container's signing key, and the
 * private key (the 64-byte PrivateKey field) is SM4-ECB-encrypted under it. The pair is kept only
 * when the private key matches the public key beside it. */
ULONG SKF_ImportECCKeyPair(void *hContainer, const ENVELOPEDKEYBLOB *pEnvelopedKeyBlob)
{
    handle *con = get(hContainer, CON);
    if (con == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (!con->app->logged_in)
    {
        return SAR_USER_NOT_LOGGED_IN;
    }
    if (pEnvelopedKeyBlob->ulSymmAlgID != SGD_SM4_ECB)
    {
        return SAR_NOTSUPPORTYETERR;
    }
    BIGNUM *sign = load_key(con, 1);
    if (sign == NULL)
    {
        return SAR_KEYNOTFOUNTERR;
    }
    uint8_t key[sizeof(((ECCCIPHERBLOB *)0)->Cipher)], plain[64];
    ULONG ret = sm2_decrypt(sign, &pEnvelopedKeyBlob->ECCCipherBlob, key);
    int outlen = 0;
    if (ret == SAR_OK && pEnvelopedKeyBlob->ECCCipherBlob.CipherLen == 16)
    {
        EVP_CIPHER_CTX *c = EVP_CIPHER_CTX_new();
        EVP_DecryptInit_ex(c, EVP_sm4_ecb(), NULL, key, NULL);
        EVP_CIPHER_CTX_set_padding(c, 0);
        EVP_DecryptUpdate(c, plain, &outlen, pEnvelopedKeyBlob->cbEncryptedPriKey, 64);
        EVP_CIPHER_CTX_free(c);
    }
    ret = outlen == 64 ? SAR_OK : SAR_INDATAERR;
    BIGNUM *d = BN_bin2bn(plain, 64, NULL);
    ECCPUBLICKEYBLOB pub;
    public_blob(d, &pub);
    if (ret == SAR_OK && memcmp(pub.XCoordinate, pEnvelopedKeyBlob->PubKey.XCoordinate, 64) == 0
        && memcmp(pub.YCoordinate, pEnvelopedKeyBlob->PubKey.YCoordinate, 64) == 0)
    {
        ret = save_key(con, 0, d) ? SAR_OK : SAR_WRITEFILEERR;
    }
    else
    {
        ret = SAR_INDATAERR;
    }
    BN_free(d);
    BN_free(sign);
    return ret;
}

/* ---- digests and external keys ---- */

ULONG SKF_DigestInit(void *hDev, ULONG ulAlgID, const ECCPUBLICKEYBLOB *pPubKey, const uint8_t *pucID, int ulIDLen, void **phHash)
{
    if (get(hDev, DEV) == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (ulAlgID != SGD_SM3)
    {
        return SAR_NOTSUPPORTYETERR;
    }
    handle *h = new_handle(HASH, "", NULL);
    h->md = EVP_MD_CTX_new();
    EVP_DigestInit_ex(h->md, EVP_sm3(), NULL);
    if (pPubKey != NULL && pucID != NULL && ulIDLen > 0)
    {
        sm2_z(pPubKey, pucID, ulIDLen, h->md);
    }
    *phHash = h;
    return SAR_OK;
}

ULONG SKF_DigestUpdate(void *hHash, const uint8_t *pbData, int ulDataLen)
{
    handle *h = get(hHash, HASH);
    if (h == NULL || h->md == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    EVP_DigestUpdate(h->md, pbData, ulDataLen);
    return SAR_OK;
}

ULONG SKF_DigestFinal(void *hHash, uint8_t *pHashData, ULONG *pulHashLen)
{
    handle *h = get(hHash, HASH);
    if (h == NULL || h->md == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (pHashData != NULL)
    {
        if (*pulHashLen < 32)
        {
            *pulHashLen = 32;
            return SAR_BUFFER_TOO_SMALL;
        }
        EVP_DigestFinal_ex(h->md, pHashData, NULL);
        EVP_MD_CTX_free(h->md);
        h->md = NULL;
    }
    *pulHashLen = 32;
    return SAR_OK;
}

/* A finished or unfinished hash stays open until closed here. */
ULONG SKF_CloseHandle(void *hHandle)
{
    handle *h = get(hHandle, HASH);
    if (h != NULL)
    {
        EVP_MD_CTX_free(h->md);
        h->md = NULL;
    }
    return close_handle(hHandle, HASH);
}

ULONG SKF_ECCVerify(void *hDev, const ECCPUBLICKEYBLOB *pECCPubKeyBlob, const uint8_t *pbData, ULONG ulDataLen, const ECCSIGNATUREBLOB *pSignature)
{
    if (get(hDev, DEV) == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    return sm2_verify(pECCPubKeyBlob, pbData, ulDataLen, pSignature->r, pSignature->s);
}

ULONG SKF_ExtECCVerify(void *hDev, const ECCPUBLICKEYBLOB *pECCPubKeyBlob, const uint8_t *pbData, ULONG ulDataLen, const ECCSIGNATUREBLOB *pSignature)
{
    return SKF_ECCVerify(hDev, pECCPubKeyBlob, pbData, ulDataLen, pSignature);
}

ULONG SKF_ExtECCEncrypt(void *hDev, const ECCPUBLICKEYBLOB *pECCPubKeyBlob, const uint8_t *pbPlainText, int ulPlainTextLen, ECCCIPHERBLOB *pCipherText)
{
    if (get(hDev, DEV) == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    return ulPlainTextLen < 0 ? SAR_INDATALENERR : sm2_encrypt(pECCPubKeyBlob, pbPlainText, (ULONG)ulPlainTextLen, pCipherText);
}

ULONG SKF_ExtECCDecrypt(void *hDev, const ECCPRIVATEKEYBLOB *pECCPriKeyBlob, const ECCCIPHERBLOB *pCipherText, uint8_t *pbPlainText, ULONG *pulPlainTextLen)
{
    if (get(hDev, DEV) == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (pbPlainText == NULL)
    {
        *pulPlainTextLen = pCipherText->CipherLen;
        return SAR_OK;
    }
    if (*pulPlainTextLen < pCipherText->CipherLen)
    {
        *pulPlainTextLen = pCipherText->CipherLen;
        return SAR_BUFFER_TOO_SMALL;
    }
    BIGNUM *d = BN_bin2bn(pECCPriKeyBlob->PrivateKey, 64, NULL);
    ULONG ret = sm2_decrypt(d, pCipherText, pbPlainText);
    *pulPlainTextLen = pCipherText->CipherLen;
    BN_free(d);
    return ret;
}

/* ---- files ---- */

ULONG SKF_EnumFiles(void *hApplication, uint8_t *szFileList, ULONG *pulSize)
{
    return list_in_app(hApplication, "files", 0, szFileList, pulSize);
}

/* The data and rights paths of a file, or an error for a bad handle or name. */
static ULONG file_paths(void *hApplication, const char *name, char *data, char *rights)
{
    handle *app = get(hApplication, APP);
    if (app == NULL)
    {
        return SAR_INVALIDHANDLEERR;
    }
    if (bad_name(name) || strlen(name) >= 32)
    {
        return SAR_NAMELENERR;
    }
    join(data, app->path, "files", name);
    join(rights, app->path, "rights", name);
    return SAR_OK;
}

ULONG SKF_CreateFile(void *hApplication, const char *szFileName, ULONG ulFileSize, ULONG ulReadRights, ULONG ulWriteRights)
{
    char data[PATH_MAX], rights[PATH_MAX], text[32];
    ULONG ret = file_paths(hApplication, szFileName, data, rights);
    if (ret != SAR_OK)
    {
        return ret;
    }
    if (access(data, F_OK) == 0)
    {
        return SAR_FILE_ALREADY_EXIST;
    }
    handle *app = hApplication;
    char dir[PATH_MAX];
    join(dir, app->path, "", "files");
    mkdir(dir, 0755);
    join(dir, app->path, "", "rights");
    mkdir(dir, 0755);
    uint8_t *zeros = calloc(1, ulFileSize + 1);
    int ok = write_all(data, zeros, ulFileSize)
        && write_all(rights, text, snprintf(text, sizeof(text), "%u %u", ulReadRights, ulWriteRights));
    free(zeros);
    return ok ? SAR_OK : SAR_FILEERR;
}

ULONG SKF_DeleteFile(void *hApplication, const char *szFileName)
{
    char data[PATH_MAX], rights[PATH_MAX];
    ULONG ret = file_paths(hApplication, szFileName, data, rights);
    if (ret != SAR_OK)
    {
        return ret;
    }
    unlink(rights);
    return unlink(data) == 0 ? SAR_OK : SAR_FILE_NOT_EXIST;
}

ULONG SKF_GetFileInfo(void *hApplication, const char *szFileName, FILEATTRIBUTE *pFileInfo)
{
    char data[PATH_MAX], rights[PATH_MAX];
    long len;
    struct stat st;
    ULONG ret = file_paths(hApplication, szFileName, data, rights);
    if (ret != SAR_OK)
    {
        return ret;
    }
    if (stat(data, &st) != 0)
    {
        return SAR_FILE_NOT_EXIST;
    }
    memset(pFileInfo, 0, sizeof(FILEATTRIBUTE));
    memcpy(pFileInfo->FileName, szFileName, strlen(szFileName));
    pFileInfo->FileSize = (ULONG)st.st_size;
    uint8_t *text = read_all(rights, &len);
    if (text != NULL)
    {
        sscanf((char *)text, "%u %u", &pFileInfo->ReadRights, &pFileInfo->WriteRights);
    }
    free(text);
    return SAR_OK;
}

ULONG SKF_WriteFile(void *hApplication, const char *szFileName, ULONG ulOffset, const uint8_t *pbData, ULONG ulSize)
{
    char data[PATH_MAX], rights[PATH_MAX];
    struct stat st;
    ULONG ret = file_paths(hApplication, szFileName, data, rights);
    if (ret != SAR_OK)
    {
        return ret;
    }
    if (stat(data, &st) != 0)
    {
        return SAR_FILE_NOT_EXIST;
    }
    if ((uint64_t)ulOffset + ulSize > (uint64_t)st.st_size)
    {
        return SAR_INDATALENERR;
    }
    FILE *f = fopen(data, "r+b");
    if (f == NULL)
    {
        return SAR_WRITEFILEERR;
    }
    int ok = fseek(f, ulOffset, SEEK_SET) == 0 && fwrite(pbData, 1, ulSize, f) == ulSize;
    return fclose(f) == 0 && ok ? SAR_OK : SAR_WRITEFILEERR;
}

ULONG SKF_ReadFile(void *hApplication, const char *szFileName, ULONG ulOffset, ULONG ulSize, uint8_t *pbOutData, ULONG *pulOutLen)
{
    char data[PATH_MAX], rights[PATH_MAX];
    long len;
    ULONG ret = file_paths(hApplication, szFileName, data, rights);
    if (ret != SAR_OK)
    {
        return ret;
    }
    uint8_t *content = read_all(data, &len);
    if (content == NULL)
    {
        return SAR_FILE_NOT_EXIST;
    }
    ULONG n = ulOffset >= (ULONG)len ? 0 : (ULONG)len - ulOffset;
    n = n < ulSize ? n : ulSize;
    if (pbOutData != NULL)
    {
        memcpy(pbOutData, content + (n ? ulOffset : 0), n);
    }
    *pulOutLen = n;
    free(content);
    return SAR_OK;
}
