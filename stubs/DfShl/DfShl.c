/*
 * Stand-in for DfShl.dll, the native library of the 007 load-in (outside code that cannot be
 * had here). It has the two functions that DFLoadInConstants declares, written from their
 * callers: a plain reversible transform keyed by the customization code. Each byte of the
 * message is added to the code's byte at its place (the code repeats) and to the byte sent
 * before it; the sum is written as two hex digits, so the text stays ASCII. The build compiles
 * it into bin/ as libDfShl.so, which Mono loads for DfShl.dll.
 */

#include <string.h>

static const char s_hex[] = "0123456789ABCDEF";

/*
 * Encrypts the message with the code into encryptedData: two hex digits a byte, then a 0. Gives
 * the length of the text written, 0 when the code is empty.
 */
int ShlEncrypt(const char *customizationCode, const char *messageToEncrypt, unsigned char *encryptedData)
{
    size_t codeLength = strlen(customizationCode);
    size_t length = strlen(messageToEncrypt);
    unsigned char previous = (unsigned char)codeLength;
    size_t i;

    if (0 == codeLength)
    {
        encryptedData[0] = 0;
        return 0;
    }
    for (i = 0; i < length; i++)
    {
        previous = (unsigned char)(messageToEncrypt[i] + customizationCode[i % codeLength] + previous);
        encryptedData[2 * i] = s_hex[previous >> 4];
        encryptedData[2 * i + 1] = s_hex[previous & 0x0F];
    }
    encryptedData[2 * length] = 0;
    return (int)(2 * length);
}

static int HexValue(unsigned char digit)
{
    const char *found = 0 == digit ? NULL : strchr(s_hex, digit);
    return NULL == found ? -1 : (int)(found - s_hex);
}

/*
 * Decrypts what ShlEncrypt wrote with the same code (hex text ending with a 0) into
 * decryptedData, then a 0. Gives the length of the message, -1 when the code is empty or the
 * text is not such hex.
 */
int ShlDecrypt(const char *customizationCode, const unsigned char *messageToDecrypt, unsigned char *decryptedData)
{
    size_t codeLength = strlen(customizationCode);
    size_t length = strlen((const char *)messageToDecrypt);
    unsigned char previous = (unsigned char)codeLength;
    size_t i;

    if (0 == codeLength || 0 != length % 2)
    {
        return -1;
    }
    for (i = 0; i < length / 2; i++)
    {
        int high = HexValue(messageToDecrypt[2 * i]);
        int low = HexValue(messageToDecrypt[2 * i + 1]);
        unsigned char current;
        if (high < 0 || low < 0)
        {
            return -1;
        }
        current = (unsigned char)(high * 16 + low);
        decryptedData[i] = (unsigned char)(current - customizationCode[i % codeLength] - previous);
        previous = current;
    }
    decryptedData[length / 2] = 0;
    return (int)(length / 2);
}
