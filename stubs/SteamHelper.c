/*
 * STAND-IN for the native SteamHelper.dll, which talks to a running Steam client. Steam is not on
 * these machines, so this file gives the same exports and answers from the settings file
 * steam_settings.txt in the working directory, read by NvSteam_Initialize:
 *
 *   appid=230780
 *   user=Some User
 *   steamid=76561197960287930
 *   dlc=230790,1,Name of the DLC      (app id, installed 0/1, name; one line per DLC)
 *
 * It answers as a store whose user owns nothing: no license, no DLC, no license key.
 * Built by stubs/SteamHelper.targets with cc into a shared library named SteamHelper.dll.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DLCS 64
#define MAX_NAME 256

typedef struct { uint32_t appId; int installed; char name[MAX_NAME]; } Dlc;

static uint32_t gAppId;
static int64_t gSteamId;
static char gUserName[MAX_NAME];
static Dlc gDlcs[MAX_DLCS];
static int32_t gDlcCount;

static void CopyText(char *aTarget, const char *aSource)
{
  size_t lLength = strcspn(aSource, "\r\n");
  if (lLength >= MAX_NAME)
    lLength = MAX_NAME - 1;
  memcpy(aTarget, aSource, lLength);
  aTarget[lLength] = 0;
}

/* Copies at most aBufferLength bytes of aText, without terminator, and returns the count. */
static int32_t CopyOut(uint8_t *aBuffer, int32_t aBufferLength, const char *aText)
{
  int32_t lLength = (int32_t)strlen(aText);
  if (lLength > aBufferLength)
    lLength = aBufferLength;
  memcpy(aBuffer, aText, (size_t)lLength);
  return lLength;
}

/* Returns 1 when the settings file names an app id, like a client that is running and logged in. */
int NvSteam_Initialize(uint32_t aAppId)
{
  char lLine[512];
  FILE *lFile = fopen("steam_settings.txt", "r");
  gAppId = aAppId;
  gSteamId = 0;
  gUserName[0] = 0;
  gDlcCount = 0;
  if (lFile == NULL)
    return 0;
  while (fgets(lLine, sizeof lLine, lFile) != NULL)
  {
    if (strncmp(lLine, "appid=", 6) == 0 && aAppId == 0)
      gAppId = (uint32_t)strtoul(lLine + 6, NULL, 10);
    else if (strncmp(lLine, "user=", 5) == 0)
      CopyText(gUserName, lLine + 5);
    else if (strncmp(lLine, "steamid=", 8) == 0)
      gSteamId = strtoll(lLine + 8, NULL, 10);
    else if (strncmp(lLine, "dlc=", 4) == 0 && gDlcCount < MAX_DLCS)
    {
      char *lRest;
      Dlc *lDlc = &gDlcs[gDlcCount++];
      lDlc->appId = (uint32_t)strtoul(lLine + 4, &lRest, 10);
      lDlc->installed = (int)strtol(lRest + (*lRest == ','), &lRest, 10) != 0;
      CopyText(lDlc->name, lRest + (*lRest == ','));
    }
  }
  fclose(lFile);
  return gAppId != 0;
}

void NvSteam_Shutdown(void)
{
  gAppId = 0;
  gDlcCount = 0;
}

int64_t NvSteam_UserGetId(void) { return gSteamId; }

int32_t NvSteam_UserGetName(uint8_t *aNameBuffer, int32_t aBufferLength)
{
  return CopyOut(aNameBuffer, aBufferLength, gUserName);
}

/* 0: not licensed. The user of this stand-in owns nothing. */
int NvSteam_UserHasLicense(uint32_t aAppId, int aTimeOutMs)
{
  (void)aAppId;
  (void)aTimeOutMs;
  return 0;
}

/* Copies no key and returns its length, 0. */
int NvSteam_CopyLicenseKey(uint8_t *aKeyBuffer)
{
  (void)aKeyBuffer;
  return 0;
}

int NvSteam_UserHasDLC(uint32_t aAppId)
{
  (void)aAppId;
  return 0;
}

int32_t NvSteam_GetDlcCount(void) { return gDlcCount; }

/* Fills the DLC at aIndex, never owned; on return *aBufferLength is the length of the name. */
int NvSteam_GetDlcInfo(int32_t aIndex, uint32_t *aAppId, int *aInstalled, int *aOwned, uint8_t *aNameBuffer,
  int32_t *aBufferLength)
{
  *aAppId = 0;
  *aInstalled = 0;
  *aOwned = 0;
  if (aIndex < 0 || aIndex >= gDlcCount)
  {
    *aBufferLength = 0;
    return 0;
  }
  *aAppId = gDlcs[aIndex].appId;
  *aInstalled = gDlcs[aIndex].installed;
  *aBufferLength = CopyOut(aNameBuffer, *aBufferLength, gDlcs[aIndex].name);
  return 1;
}

uint32_t NvSteam_GetAppId(void) { return gAppId; }
