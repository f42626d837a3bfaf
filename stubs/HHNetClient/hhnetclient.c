/* Stands in for the B-series camera maker's network client library HHNetClient.dll (the HHNET_* entry points
   that 016_PeldatroBSeriesCamSettings/src/wrapperNetClient.cs declares). The device's wire protocol is not in
   the tree, so this client reaches no device: the library starts, a search finds no server, and every call
   that would talk to a device fails with HHERR_CONNECTION_FAILED (998, HHNET_ERROR_OPENDEVICE), as for a
   camera that cannot be reached. Closing or logging off a handle succeeds: this client never hands one out. */
#include <stddef.h>

#define HHERR_SUCCESS 0
#define HHERR_CONNECTION_FAILED 998

typedef void *HANDLE;

int HHNET_Startup(HANDLE hNotifyWnd, unsigned nCommandID, unsigned nReserved, int bReserved1, int bReserved2, const char *pLocalIP) { return HHERR_SUCCESS; }
int HHNET_Cleanup(void) { return HHERR_SUCCESS; }
int HHNET_MessageCallback(void *pCallback) { return HHERR_SUCCESS; }
int HHNET_SearchAllServer(unsigned nTimeWait, void *CallBackServerFind) { return HHERR_SUCCESS; }

int HHNET_LogonServer(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, int clientId, HANDLE *hLogonServer, HANDLE hNotifyWindow)
{ *hLogonServer = NULL; return HHERR_CONNECTION_FAILED; }
int HHNET_OpenChannel(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, void *pOpenInfo, HANDLE *hOpenChannel, HANDLE hNotifyWindow)
{ *hOpenChannel = NULL; return HHERR_CONNECTION_FAILED; }
int HHNET_TalkRequsest(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, void *callback, void *pContext, HANDLE *hTalk, HANDLE hNotifyWindow)
{ *hTalk = NULL; return HHERR_CONNECTION_FAILED; }
int HHNET_OpenSearchRecInfo(const char *ip, unsigned short port, const char *user, const char *pwd, HANDLE *hSearch)
{ *hSearch = NULL; return HHERR_CONNECTION_FAILED; }
int HHNET_OpenSearchRecInfoEx(const char *ip, unsigned short port, const char *user, const char *pwd, HANDLE *hSearch, unsigned *bSupportNew)
{ *hSearch = NULL; *bSupportNew = 0; return HHERR_CONNECTION_FAILED; }
int HHNET_OpenFile(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, void *pOpenInfo, HANDLE *hFile)
{ *hFile = NULL; return HHERR_CONNECTION_FAILED; }
int HHNET_OpenFileEx(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, void *pOpenInfo, HANDLE *hFile)
{ *hFile = NULL; return HHERR_CONNECTION_FAILED; }

int HHNET_ReadServerInfo(HANDLE hServer, void *pServerInfo) { return HHERR_CONNECTION_FAILED; }
int HHNET_ReadChannelInfo(HANDLE hOpenChannel, void *channelInfo) { return HHERR_CONNECTION_FAILED; }
int HHNET_GetServerConfig(HANDLE hServer, int cmd, void *pConfigBuf, void *pConfigBufSize, void *pAppend) { return HHERR_CONNECTION_FAILED; }
int HHNET_SetServerConfig(HANDLE hServer, unsigned cmd, void *pConfigBuf, unsigned nConfigBufSize, unsigned dwAppend) { return HHERR_CONNECTION_FAILED; }
int HHNET_Update(HANDLE hServer, unsigned nUpdateCommand, const char *pFilePath) { return HHERR_CONNECTION_FAILED; }
int HHNET_TalkReadInfo(HANDLE hTalk, void *talkInfo) { return HHERR_CONNECTION_FAILED; }
int HHNET_TalkSend(HANDLE hTalk, void *pTalkData, unsigned nDataLen) { return HHERR_CONNECTION_FAILED; }
int HHNET_SearchRecFile(HANDLE hSearch, void *pSearchRecFile) { return HHERR_CONNECTION_FAILED; }
int HHNET_SearchRecFileEX(HANDLE hSearch, void *pSearchRecFile) { return HHERR_CONNECTION_FAILED; }
int HHNET_ReadFile(HANDLE hFile, unsigned count, unsigned size, void *pBuffer, unsigned *readCount) { *readCount = 0; return HHERR_CONNECTION_FAILED; }
int HHNET_SeekFile(HANDLE hFile, int offset, int origin) { return HHERR_CONNECTION_FAILED; }
int HHNET_TellFile(HANDLE hFile, int *pos) { *pos = 0; return HHERR_CONNECTION_FAILED; }
int HHNET_EofFile(HANDLE hFile, int *isEnd) { *isEnd = 0; return HHERR_CONNECTION_FAILED; }
int HHNET_ReadFirstFrame(HANDLE hFile, void *pBuffer, unsigned *validSize, int *unreadSize) { *validSize = 0; *unreadSize = 0; return HHERR_CONNECTION_FAILED; }
int HHNET_ReadNextFrame(HANDLE hFile, void *pBuffer, unsigned *validSize, int *unreadSize) { *validSize = 0; *unreadSize = 0; return HHERR_CONNECTION_FAILED; }

int HHNET_LogoffServer(HANDLE hServer) { return HHERR_SUCCESS; }
int HHNET_CloseChannel(HANDLE hOpenChannel) { return HHERR_SUCCESS; }
int HHNET_TalkStop(HANDLE hTalk) { return HHERR_SUCCESS; }
int HHNET_CloseSearchRecInfo(HANDLE hSearch) { return HHERR_SUCCESS; }
int HHNET_CloseFile(HANDLE hFile) { return HHERR_SUCCESS; }
