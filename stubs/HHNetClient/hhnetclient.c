/* Stands in for the B-series camera maker's network client library HHNetClient.dll (the HHNET_* entry points
   that 016_PeldatroBSeriesCamSettings/src/wrapperNetClient.cs declares), against the loopback B-series stand-in
   (stubs/BSeriesDevice). The maker's wire protocol is not in the tree: the two speak a protocol of their own,
   little-endian over TCP to the camera's data port (BSeriesCamera.cs describes it). A request is int op, int arg,
   int length, then the bytes; an answer is int code (HHERR_CODE), int length, then the bytes. The device sends the
   structs as the callers lay them out; this library only fills in its own handles.
   - logon: a request connection (logon, server info, get and set config) and an alarm connection whose answers go
     to the message callback as alarm messages (3, ALARM_MSG_NOTIFY) from a thread of the logon;
   - a channel: a connection of its own, whose answers (HV_FRAME_HEAD and data) go to the stream callback from a
     thread of the channel; once HHNET_CloseChannel returns, which it does within 2 s, no callback starts;
   - the search: a "HHNET search" datagram to 127.0.0.1:SEARCH_PORT, each answer to the callback before it returns;
   - a firmware update: the file read at the call and sent in parts on a connection of its own by a thread of the
     update, its progress to the message callback (4, HH_PERCENT_NOTIFY: 0-100, -1 when the upload fails);
   - the SD card: a record search (a connection; each record the device lists for the date, channel and times goes
     to the callback before HHNET_SearchRecFile returns) and a record file (the device's record fetched at the open;
     reads, seeks and frames are then taken from it here);
   - talk: a connection whose HHNET_TalkSend each reach the device; the device sends no sound back on it.
   PTZ is a set config (HHNET_GET_SET_PAN_CTRL), which the device keeps like any block.
   Handles count up from 1 and are never reused. A device that cannot be reached, or does not answer a request
   within ANSWER_SECONDS, gives HHERR_CONNECTION_FAILED (998). */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define HHERR_SUCCESS 0
#define HHERR_FAILURE 1
#define HHERR_CONNECTION_FAILED 998
#define HHERR_NETOPEN_FILE_END 1006
#define SEARCH_PORT 19048
#define ANSWER_SECONDS 5
#define UPLOAD_PART 65536
#define MSG_ALARM 3
#define MSG_UPLOAD_PERCENT 4
enum { OP_LOGON = 1, OP_SERVER_INFO, OP_GET_CONFIG, OP_SET_CONFIG, OP_OPEN_CHANNEL, OP_WATCH_ALARMS, OP_UPDATE, OP_SEARCH_RECORDS,
    OP_OPEN_FILE, OP_TALK, OP_TALK_DATA };
/* a session: a logon or a channel (told apart by watch_fd), a record search, a record file or a talk */
enum { KIND_LOGON_OR_CHANNEL, KIND_SEARCH, KIND_FILE, KIND_TALK };

typedef void *HANDLE;
typedef int (*MessageCallback)(void *wParam, void *lParam);
typedef int (*ServerFindCallback)(void *pServerInfo);
typedef int (*StreamCallback)(HANDLE hOpenChannel, void *pStreamData, int dwClientID, void *pContext, int encodeVideoType, void *pAVInfo);

typedef struct { unsigned nVideoEncodeType, nVideoHeight, nVideoWidth, nAudioEncodeType, nAudioChannels, nAudioBits, nAudioSamples; } HHAV_INFO;
typedef struct { HANDLE hServer, hOpenChannel; unsigned nOpenChannelNo, dwClientID; int encodeVideoType; HHAV_INFO avInformation; } HH_CHANNEL_INFO;
typedef struct { int dwClientID; unsigned nOpenChannel; int protocolType; StreamCallback funcStreamCallback; void *pCallbackContext; } HHOPEN_CHANNEL_INFO;
typedef struct { HANDLE hLogonServer; unsigned dwClientID; } ALARM_MSG_HEAD;
typedef struct { HANDLE hLogon; unsigned dwClientID; int dwPercent; } HH_PERCENT_NOTIFY;
typedef struct { unsigned nAudioEncodeType, nAudioChannels, nAudioSamples, nMachineType; } HH_TALK_INFO;
typedef struct { char szFileName[260]; } HH_FILE_INFO;
typedef struct
{
    unsigned dwClientID;
    unsigned char recType;
    char szTime1[6], szTime2[6], szDir[261];
    void (*funcSearchRecFileCallback)(unsigned dwClientID, void *pRecFile);
} HH_SEARCH_REC_FILE;
typedef struct
{
    unsigned dwClientID, dwSocketTimeOut;
    char szOpenMode[5], szDeviceName[33];
    struct { char szServerIP[129], szUserName[17], szUserPassword[17], szFileName[260]; } hhFile;
    unsigned dwFileSize;
} HHOPEN_FILE_INFO;
typedef struct
{
    int DvsType;
    char Name[32], IPAddress[16], Mask[16], Gateway[16], DNS[16], MulticastIPAddress[16];
    unsigned char MacAddress[6];
    unsigned short DataPort, WebPort, MulticastPort;
    int ChannelTotal, DeviceID;
} SERVER_FIND_INFO;

typedef struct session
{
    struct session *next;
    HANDLE handle;
    int fd, watch_fd;          /* logon: requests and alarms; channel: the frames in fd */
    int client_id, has_thread;
    pthread_t thread;
    pthread_mutex_t request_lock;  /* one request at a time */
    pthread_mutex_t lock;          /* held while a callback runs */
    volatile int stopping;
    HHOPEN_CHANNEL_INFO open;  /* channel */
    HH_CHANNEL_INFO info;
    int kind;
    char ip[16], user[64], pwd[64];  /* logon: the address and login, for an update's connection */
    unsigned short port;
    char *file;                /* record file: its bytes, its size and the read position */
    long file_size, position;
    HH_TALK_INFO talk;
} session;

static session *sessions;
static uintptr_t last_handle;
static pthread_mutex_t sessions_lock = PTHREAD_MUTEX_INITIALIZER;
/* The message callback of each start-up not yet cleaned up (each AppDomain that loads the driver starts the
   library once); the latest one is called, and a clean-up ends the latest start-up. */
static MessageCallback message_callbacks[16];
static int startups;

static MessageCallback message_callback(void)
{
    pthread_mutex_lock(&sessions_lock);
    MessageCallback callback = startups > 0 && startups <= 16 ? message_callbacks[startups - 1] : NULL;
    pthread_mutex_unlock(&sessions_lock);
    return callback;
}

/* Sends (out) or reads count bytes within the socket's own time limit (SO_SNDTIMEO, SO_RCVTIMEO; none: no limit),
   counted once for the whole: Mono's collector stops threads with signals, which interrupt the wait, and a socket call
   taken up again would start a fresh limit. */
static int transfer(int fd, void *bytes, size_t count, int out)
{
    struct timeval limit = { 0 };
    socklen_t size = sizeof limit;
    struct timespec start, now;
    getsockopt(fd, SOL_SOCKET, out ? SO_SNDTIMEO : SO_RCVTIMEO, &limit, &size);
    long span = limit.tv_sec * 1000L + (limit.tv_usec + 999) / 1000;
    clock_gettime(CLOCK_MONOTONIC, &start);
    for (size_t done = 0; done < count;)
    {
        clock_gettime(CLOCK_MONOTONIC, &now);
        long left = span - (now.tv_sec - start.tv_sec) * 1000L - (now.tv_nsec - start.tv_nsec) / 1000000;
        struct pollfd p = { .fd = fd, .events = out ? POLLOUT : POLLIN };
        int ready = poll(&p, 1, !span ? -1 : left > 0 ? (int)left : 0);
        if (ready < 0 && errno == EINTR)
            continue;
        if (ready <= 0)
            return -1;
        ssize_t n = out ? send(fd, (char *)bytes + done, count - done, MSG_NOSIGNAL | MSG_DONTWAIT)
            : recv(fd, (char *)bytes + done, count - done, MSG_DONTWAIT);
        if (n < 0 && (errno == EINTR || errno == EAGAIN))
            continue;
        if (n <= 0)
            return -1;
        done += n;
    }
    return 0;
}

/* One answer: its code, and its bytes (malloc'ed, freed by the caller) and length; 998 when the connection fails. */
static int read_answer(int fd, char **bytes, int *length)
{
    int head[2];
    *bytes = NULL;
    if (transfer(fd, head, sizeof head, 0) < 0 || head[1] < 0 || !(*bytes = malloc(head[1] + 1)) || transfer(fd, *bytes, head[1], 0) < 0)
    {
        free(*bytes);
        *bytes = NULL;
        return HHERR_CONNECTION_FAILED;
    }
    *length = head[1];
    return head[0];
}

static int request(int fd, int op, int arg, const void *payload, int length, char **answer, int *answer_length)
{
    int head[3] = { op, arg, length };
    *answer = NULL;
    int code = transfer(fd, head, sizeof head, 1) < 0 || transfer(fd, (void *)payload, length, 1) < 0 ? HHERR_CONNECTION_FAILED
        : read_answer(fd, answer, answer_length);
    /* a late answer would be taken for the next request's: a connection that failed is not used again */
    if (code == HHERR_CONNECTION_FAILED && !*answer)
        shutdown(fd, SHUT_RDWR);
    return code;
}

/* A connection to ip:port that has passed the request op with the login; -1 and the code otherwise. */
static int open_connection(const char *ip, unsigned short port, const char *user, const char *pwd, int op, int arg, char **answer, int *answer_length, int *code)
{
    struct sockaddr_in address = { .sin_family = AF_INET, .sin_port = htons(port) };
    char login[96];
    int length = snprintf(login, sizeof login, "%s%c%s", user ? user : "", 0, pwd ? pwd : "") + 1;
    if (length > (int)sizeof login)
        length = sizeof login;
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    *code = HHERR_CONNECTION_FAILED;
    *answer = NULL;
    if (fd < 0)
        return -1;
    /* a device that does not connect, take or answer within ANSWER_SECONDS fails the call (the send limit is the connect's) */
    struct timeval limit = { .tv_sec = ANSWER_SECONDS }, none = { 0 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &limit, sizeof limit);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &limit, sizeof limit);
    if (!ip || inet_pton(AF_INET, ip, &address.sin_addr) != 1 || connect(fd, (struct sockaddr *)&address, sizeof address) < 0
        || (*code = request(fd, op, arg, login, length, answer, answer_length)) != HHERR_SUCCESS)
    {
        free(*answer);
        *answer = NULL;
        close(fd);
        return -1;
    }
    /* frames and alarms come when the device has them */
    if (op == OP_OPEN_CHANNEL || op == OP_WATCH_ALARMS)
        setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &none, sizeof none);
    return fd;
}

static session *new_session(int fd)
{
    session *s = calloc(1, sizeof *s);
    s->fd = fd;
    s->watch_fd = -1;
    pthread_mutex_init(&s->request_lock, NULL);
    pthread_mutex_init(&s->lock, NULL);
    pthread_mutex_lock(&sessions_lock);
    s->handle = (HANDLE)++last_handle;
    s->next = sessions;
    sessions = s;
    pthread_mutex_unlock(&sessions_lock);
    return s;
}

static session *find_session(HANDLE handle, int unlink)
{
    pthread_mutex_lock(&sessions_lock);
    session **p = &sessions;
    while (*p && (*p)->handle != handle)
        p = &(*p)->next;
    session *s = *p;
    if (s && unlink)
        *p = s->next;
    pthread_mutex_unlock(&sessions_lock);
    return s;
}

/* The thread of a logon (alarm answers to the message callback) or of a channel (frames to the stream callback). */
static void *deliver(void *arg)
{
    session *s = arg;
    int fd = s->watch_fd >= 0 ? s->watch_fd : s->fd;
    char *bytes;
    int length;
    while (!s->stopping && read_answer(fd, &bytes, &length) == HHERR_SUCCESS)
    {
        pthread_mutex_lock(&s->lock);
        MessageCallback callback = s->watch_fd >= 0 ? message_callback() : NULL;
        if (!s->stopping && callback && length >= (int)sizeof(ALARM_MSG_HEAD))
        {
            ((ALARM_MSG_HEAD *)bytes)->hLogonServer = s->handle;
            ((ALARM_MSG_HEAD *)bytes)->dwClientID = s->client_id;
            callback((void *)MSG_ALARM, bytes);
        }
        else if (!s->stopping && s->watch_fd < 0 && s->open.funcStreamCallback)
            s->open.funcStreamCallback(s->handle, bytes, s->open.dwClientID, s->open.pCallbackContext, s->info.encodeVideoType, &s->info.avInformation);
        pthread_mutex_unlock(&s->lock);
        free(bytes);
    }
    return NULL;
}

/* Ends the session of a handle: no callback starts once this returns, within 2 s. */
static int end_session(HANDLE handle)
{
    session *s = find_session(handle, 1);
    if (!s)
        return HHERR_SUCCESS;
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += 2;
    int locked = pthread_equal(s->thread, pthread_self()) ? 0 : pthread_mutex_timedlock(&s->lock, &deadline) == 0;
    s->stopping = 1;
    if (locked)
        pthread_mutex_unlock(&s->lock);
    shutdown(s->fd, SHUT_RDWR);
    if (s->watch_fd >= 0)
        shutdown(s->watch_fd, SHUT_RDWR);
    if (s->has_thread && (pthread_equal(s->thread, pthread_self()) || pthread_timedjoin_np(s->thread, NULL, &deadline) != 0))
    {
        /* the thread is in a callback that has not returned: it ends by itself and keeps the session */
        pthread_detach(s->thread);
        return HHERR_SUCCESS;
    }
    close(s->fd);
    if (s->watch_fd >= 0)
        close(s->watch_fd);
    pthread_mutex_destroy(&s->request_lock);
    pthread_mutex_destroy(&s->lock);
    free(s->file);
    free(s);
    return HHERR_SUCCESS;
}

int HHNET_Startup(HANDLE hNotifyWnd, unsigned nCommandID, unsigned nReserved, int bReserved1, int bReserved2, const char *pLocalIP)
{
    pthread_mutex_lock(&sessions_lock);
    if (startups < 16)
        message_callbacks[startups] = NULL;
    startups++;
    pthread_mutex_unlock(&sessions_lock);
    return HHERR_SUCCESS;
}

int HHNET_Cleanup(void)
{
    pthread_mutex_lock(&sessions_lock);
    if (startups > 0)
        startups--;
    pthread_mutex_unlock(&sessions_lock);
    return HHERR_SUCCESS;
}

int HHNET_MessageCallback(void *pCallback)
{
    pthread_mutex_lock(&sessions_lock);
    if (startups > 0 && startups <= 16)
        message_callbacks[startups - 1] = (MessageCallback)pCallback;
    pthread_mutex_unlock(&sessions_lock);
    return HHERR_SUCCESS;
}

int HHNET_SearchAllServer(unsigned nTimeWait, void *CallBackServerFind)
{
    struct sockaddr_in device = { .sin_family = AF_INET, .sin_port = htons(SEARCH_PORT), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    struct timespec now, end;
    int fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (fd < 0)
        return HHERR_CONNECTION_FAILED;
    sendto(fd, "HHNET search", 12, 0, (struct sockaddr *)&device, sizeof device);
    clock_gettime(CLOCK_MONOTONIC, &end);
    end.tv_sec += nTimeWait / 1000;
    end.tv_nsec += (nTimeWait % 1000) * 1000000L;
    for (;;)
    {
        clock_gettime(CLOCK_MONOTONIC, &now);
        long wait = (end.tv_sec - now.tv_sec) * 1000 + (end.tv_nsec - now.tv_nsec) / 1000000;
        struct pollfd p = { .fd = fd, .events = POLLIN };
        int ready = wait > 0 ? poll(&p, 1, wait) : 0;
        if (ready < 0 && errno == EINTR)
            continue;
        if (ready <= 0)
            break;
        /* int machine type, int channels, ushort data port, ushort web port, 6 bytes MAC, the name */
        unsigned char answer[64] = { 0 };
        struct sockaddr_in from;
        socklen_t from_length = sizeof from;
        ssize_t n = recvfrom(fd, answer, sizeof answer - 1, 0, (struct sockaddr *)&from, &from_length);
        if (n < 18 || !CallBackServerFind)
            continue;
        SERVER_FIND_INFO info = { 0 };
        memcpy(&info.DvsType, answer, 4);
        memcpy(&info.ChannelTotal, answer + 4, 4);
        memcpy(&info.DataPort, answer + 8, 2);
        memcpy(&info.WebPort, answer + 10, 2);
        memcpy(info.MacAddress, answer + 12, 6);
        strncpy(info.Name, (char *)answer + 18, sizeof info.Name - 1);
        inet_ntop(AF_INET, &from.sin_addr, info.IPAddress, sizeof info.IPAddress);
        ((ServerFindCallback)CallBackServerFind)(&info);
    }
    close(fd);
    return HHERR_SUCCESS;
}

int HHNET_LogonServer(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, int clientId, HANDLE *hLogonServer, HANDLE hNotifyWindow)
{
    char *answer;
    int length, code;
    *hLogonServer = NULL;
    int fd = open_connection(ip, port, user, pwd, OP_LOGON, 0, &answer, &length, &code);
    if (fd < 0)
        return code;
    free(answer);
    int watch_fd = open_connection(ip, port, user, pwd, OP_WATCH_ALARMS, 0, &answer, &length, &code);
    if (watch_fd < 0)
    {
        close(fd);
        return code;
    }
    free(answer);
    session *s = new_session(fd);
    s->watch_fd = watch_fd;
    s->client_id = clientId;
    snprintf(s->ip, sizeof s->ip, "%s", ip);
    snprintf(s->user, sizeof s->user, "%s", user ? user : "");
    snprintf(s->pwd, sizeof s->pwd, "%s", pwd ? pwd : "");
    s->port = port;
    s->has_thread = pthread_create(&s->thread, NULL, deliver, s) == 0;
    *hLogonServer = s->handle;
    return HHERR_SUCCESS;
}

int HHNET_LogoffServer(HANDLE hServer) { return end_session(hServer); }

/* The session of a handle if it is of that kind, else NULL. */
static session *session_of(HANDLE handle, int kind)
{
    session *s = find_session(handle, 0);
    return s && s->kind == kind ? s : NULL;
}

/* A request on the connection of a session of that kind; 998 for a handle that is not one. */
static int session_request(HANDLE handle, int kind, int op, int arg, const void *payload, int length, char **answer, int *answer_length)
{
    session *s = session_of(handle, kind);
    *answer = NULL;
    if (!s || (kind == KIND_LOGON_OR_CHANNEL && s->watch_fd < 0))
        return HHERR_CONNECTION_FAILED;
    pthread_mutex_lock(&s->request_lock);
    int code = request(s->fd, op, arg, payload, length, answer, answer_length);
    pthread_mutex_unlock(&s->request_lock);
    return code;
}

static int logon_request(HANDLE hServer, int op, int arg, const void *payload, int length, char **answer, int *answer_length)
{
    return session_request(hServer, KIND_LOGON_OR_CHANNEL, op, arg, payload, length, answer, answer_length);
}

int HHNET_ReadServerInfo(HANDLE hServer, void *pServerInfo)
{
    char *answer;
    int length, code = logon_request(hServer, OP_SERVER_INFO, 0, NULL, 0, &answer, &length);
    if (code == HHERR_SUCCESS)
    {
        memcpy(pServerInfo, answer, length);
        *(HANDLE *)pServerInfo = hServer;
    }
    free(answer);
    return code;
}

int HHNET_GetServerConfig(HANDLE hServer, int cmd, void *pConfigBuf, void *pConfigBufSize, void *pAppend)
{
    unsigned channel = pAppend ? *(unsigned *)pAppend : 0;
    int size = pConfigBufSize ? *(int *)pConfigBufSize : 0;
    char *answer;
    int length, code = logon_request(hServer, OP_GET_CONFIG, cmd, &channel, sizeof channel, &answer, &length);
    if (code == HHERR_SUCCESS)
        memcpy(pConfigBuf, answer, length < size ? length : size);
    free(answer);
    return code;
}

int HHNET_SetServerConfig(HANDLE hServer, unsigned cmd, void *pConfigBuf, unsigned nConfigBufSize, unsigned dwAppend)
{
    char *payload = malloc(sizeof dwAppend + nConfigBufSize), *answer;
    int length, code;
    memcpy(payload, &dwAppend, sizeof dwAppend);
    if (nConfigBufSize)
        memcpy(payload + sizeof dwAppend, pConfigBuf, nConfigBufSize);
    code = logon_request(hServer, OP_SET_CONFIG, cmd, payload, sizeof dwAppend + nConfigBufSize, &answer, &length);
    free(payload);
    free(answer);
    return code;
}

int HHNET_OpenChannel(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, void *pOpenInfo, HANDLE *hOpenChannel, HANDLE hNotifyWindow)
{
    HHOPEN_CHANNEL_INFO *open = pOpenInfo;
    char *answer;
    int length, code;
    *hOpenChannel = NULL;
    int fd = open_connection(ip, port, user, pwd, OP_OPEN_CHANNEL, open->nOpenChannel, &answer, &length, &code);
    if (fd < 0)
        return code;
    session *s = new_session(fd);
    s->open = *open;
    memcpy(&s->info, answer, length < (int)sizeof s->info ? length : (int)sizeof s->info);
    free(answer);
    s->info.hOpenChannel = s->handle;
    s->info.dwClientID = open->dwClientID;
    s->has_thread = pthread_create(&s->thread, NULL, deliver, s) == 0;
    *hOpenChannel = s->handle;
    return HHERR_SUCCESS;
}

int HHNET_CloseChannel(HANDLE hOpenChannel) { return end_session(hOpenChannel); }

int HHNET_ReadChannelInfo(HANDLE hOpenChannel, void *channelInfo)
{
    session *s = find_session(hOpenChannel, 0);
    if (!s || s->watch_fd >= 0)
        return HHERR_CONNECTION_FAILED;
    memcpy(channelInfo, &s->info, sizeof s->info);
    return HHERR_SUCCESS;
}

/* A session of a kind on a connection that has passed the logon (op) with the login; its handle, or the code. */
static int open_session(const char *ip, unsigned short port, const char *user, const char *pwd, int op, int kind, HANDLE *handle, char **answer, int *length)
{
    int code, fd = open_connection(ip, port, user, pwd, op, 0, answer, length, &code);
    *handle = NULL;
    if (fd < 0)
        return code;
    session *s = new_session(fd);
    s->kind = kind;
    *handle = s->handle;
    return HHERR_SUCCESS;
}

typedef struct { HANDLE logon; unsigned client_id, command; char ip[16], user[64], pwd[64]; unsigned short port; char *bytes; long size; } upload;

static void upload_percent(upload *u, int percent)
{
    HH_PERCENT_NOTIFY notify = { u->logon, u->client_id, percent };
    MessageCallback callback = message_callback();
    if (callback)
        callback((void *)MSG_UPLOAD_PERCENT, &notify);
}

/* The thread of an update: the file in parts of UPLOAD_PART (int offset, int size, the bytes), the percent after each. */
static void *send_update(void *arg)
{
    upload *u = arg;
    char *answer;
    int length, code, percent = 0;
    int fd = open_connection(u->ip, u->port, u->user, u->pwd, OP_LOGON, 0, &answer, &length, &code);
    free(answer);
    for (long done = 0; fd >= 0 && percent >= 0 && (done < u->size || done == 0);)
    {
        int part = u->size - done < UPLOAD_PART ? u->size - done : UPLOAD_PART;
        char *payload = malloc(8 + part);
        int head[2] = { (int)done, (int)u->size };
        memcpy(payload, head, sizeof head);
        memcpy(payload + 8, u->bytes + done, part);
        code = request(fd, OP_UPDATE, u->command, payload, 8 + part, &answer, &length);
        free(payload);
        free(answer);
        done += part;
        percent = code != HHERR_SUCCESS ? -1 : u->size ? (int)(done * 100 / u->size) : 100;
        upload_percent(u, percent);
        if (!u->size)
            break;
    }
    if (fd < 0)
        upload_percent(u, -1);
    else
        close(fd);
    free(u->bytes);
    free(u);
    return NULL;
}

int HHNET_Update(HANDLE hServer, unsigned nUpdateCommand, const char *pFilePath)
{
    session *s = session_of(hServer, KIND_LOGON_OR_CHANNEL);
    FILE *file = pFilePath ? fopen(pFilePath, "rb") : NULL;
    if (!s || s->watch_fd < 0 || !file)
    {
        if (file)
            fclose(file);
        return !s || s->watch_fd < 0 ? HHERR_CONNECTION_FAILED : HHERR_FAILURE;
    }
    upload *u = calloc(1, sizeof *u);
    fseek(file, 0, SEEK_END);
    u->size = ftell(file);
    rewind(file);
    u->bytes = malloc(u->size + 1);
    u->size = fread(u->bytes, 1, u->size, file);
    fclose(file);
    u->logon = hServer;
    u->client_id = s->client_id;
    u->command = nUpdateCommand;
    memcpy(u->ip, s->ip, sizeof u->ip);
    memcpy(u->user, s->user, sizeof u->user);
    memcpy(u->pwd, s->pwd, sizeof u->pwd);
    u->port = s->port;
    pthread_t thread;
    if (pthread_create(&thread, NULL, send_update, u) != 0)
    {
        free(u->bytes);
        free(u);
        return HHERR_FAILURE;
    }
    pthread_detach(thread);
    return HHERR_SUCCESS;
}

int HHNET_OpenSearchRecInfo(const char *ip, unsigned short port, const char *user, const char *pwd, HANDLE *hSearch)
{
    char *answer;
    int length, code = open_session(ip, port, user, pwd, OP_LOGON, KIND_SEARCH, hSearch, &answer, &length);
    free(answer);
    return code;
}

/* The device lists its records of the date and channel of szDir ("#yyyy-MM-dd\ipcam\<channel from 1>") that overlap
   szTime1-szTime2 ("HH:mm"), one HH_FILE_INFO each; each goes to the callback. */
int HHNET_SearchRecFile(HANDLE hSearch, void *pSearchRecFile)
{
    HH_SEARCH_REC_FILE *search = pSearchRecFile;
    char *answer;
    int length, code = session_request(hSearch, KIND_SEARCH, OP_SEARCH_RECORDS, 0, &search->recType,
        sizeof search->recType + sizeof search->szTime1 + sizeof search->szTime2 + sizeof search->szDir, &answer, &length);
    for (int i = 0; code == HHERR_SUCCESS && search->funcSearchRecFileCallback && (i + 1) * (int)sizeof(HH_FILE_INFO) <= length; i++)
        search->funcSearchRecFileCallback(search->dwClientID, answer + i * sizeof(HH_FILE_INFO));
    free(answer);
    return code;
}

int HHNET_OpenFile(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, void *pOpenInfo, HANDLE *hFile)
{
    HHOPEN_FILE_INFO *open = pOpenInfo;
    char *answer;
    int length, code = open_session(ip, port, user, pwd, OP_LOGON, KIND_FILE, hFile, &answer, &length);
    free(answer);
    answer = NULL;
    if (code == HHERR_SUCCESS)
        code = session_request(*hFile, KIND_FILE, OP_OPEN_FILE, 0, open->hhFile.szFileName, strnlen(open->hhFile.szFileName, sizeof open->hhFile.szFileName), &answer, &length);
    session *s = code == HHERR_SUCCESS ? find_session(*hFile, 0) : NULL;
    if (!s)
    {
        free(answer);
        end_session(*hFile);
        *hFile = NULL;
        return code;
    }
    s->file = answer;
    s->file_size = length;
    open->dwFileSize = length;
    return HHERR_SUCCESS;
}

/* count elements of size bytes from the position; readCount is the bytes read */
int HHNET_ReadFile(HANDLE hFile, unsigned count, unsigned size, void *pBuffer, unsigned *readCount)
{
    session *s = session_of(hFile, KIND_FILE);
    *readCount = 0;
    if (!s)
        return HHERR_CONNECTION_FAILED;
    long n = (long)count * size < s->file_size - s->position ? (long)count * size : s->file_size - s->position;
    memcpy(pBuffer, s->file + s->position, n);
    s->position += n;
    *readCount = n;
    return HHERR_SUCCESS;
}

int HHNET_SeekFile(HANDLE hFile, int offset, int origin)
{
    session *s = session_of(hFile, KIND_FILE);
    if (!s)
        return HHERR_CONNECTION_FAILED;
    long position = offset + (origin == SEEK_CUR ? s->position : origin == SEEK_END ? s->file_size : 0);
    if (position < 0 || position > s->file_size)
        return HHERR_FAILURE;
    s->position = position;
    return HHERR_SUCCESS;
}

int HHNET_TellFile(HANDLE hFile, int *pos)
{
    session *s = session_of(hFile, KIND_FILE);
    *pos = s ? s->position : 0;
    return s ? HHERR_SUCCESS : HHERR_CONNECTION_FAILED;
}

int HHNET_EofFile(HANDLE hFile, int *isEnd)
{
    session *s = session_of(hFile, KIND_FILE);
    *isEnd = s && s->position >= s->file_size;
    return s ? HHERR_SUCCESS : HHERR_CONNECTION_FAILED;
}

/* The frame at the position (HV_FRAME_HEAD, its int byte count at 4, and the data); HHERR_NETOPEN_FILE_END after the last. */
int HHNET_ReadNextFrame(HANDLE hFile, void *pBuffer, unsigned *validSize, int *unreadSize)
{
    session *s = session_of(hFile, KIND_FILE);
    unsigned data = 0;
    *validSize = 0;
    *unreadSize = s ? s->file_size - s->position : 0;
    if (!s)
        return HHERR_CONNECTION_FAILED;
    if (s->file_size - s->position >= 12)
        memcpy(&data, s->file + s->position + 4, sizeof data);
    if (s->file_size - s->position < 12 || data > s->file_size - s->position - 12)
        return HHERR_NETOPEN_FILE_END;
    memcpy(pBuffer, s->file + s->position, 12 + data);
    s->position += 12 + data;
    *validSize = 12 + data;
    *unreadSize = s->file_size - s->position;
    return HHERR_SUCCESS;
}

int HHNET_TalkRequsest(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, void *callback, void *pContext, HANDLE *hTalk, HANDLE hNotifyWindow)
{
    char *answer;
    int length, code = open_session(ip, port, user, pwd, OP_TALK, KIND_TALK, hTalk, &answer, &length);
    session *s = code == HHERR_SUCCESS ? find_session(*hTalk, 0) : NULL;
    if (s)
        memcpy(&s->talk, answer, length < (int)sizeof s->talk ? length : (int)sizeof s->talk);
    free(answer);
    return code;
}

int HHNET_TalkReadInfo(HANDLE hTalk, void *talkInfo)
{
    session *s = session_of(hTalk, KIND_TALK);
    if (!s)
        return HHERR_CONNECTION_FAILED;
    memcpy(talkInfo, &s->talk, sizeof s->talk);
    return HHERR_SUCCESS;
}

int HHNET_TalkSend(HANDLE hTalk, void *pTalkData, unsigned nDataLen)
{
    char *answer;
    int length, code = session_request(hTalk, KIND_TALK, OP_TALK_DATA, 0, pTalkData, nDataLen, &answer, &length);
    free(answer);
    return code;
}

int HHNET_TalkStop(HANDLE hTalk) { return end_session(hTalk); }
int HHNET_CloseSearchRecInfo(HANDLE hSearch) { return end_session(hSearch); }
int HHNET_CloseFile(HANDLE hFile) { return end_session(hFile); }

int HHNET_OpenSearchRecInfoEx(const char *ip, unsigned short port, const char *user, const char *pwd, HANDLE *hSearch, unsigned *bSupportNew)
{ *hSearch = NULL; *bSupportNew = 0; return HHERR_CONNECTION_FAILED; }
int HHNET_OpenFileEx(const char *ip, unsigned short port, const char *dev, const char *user, const char *pwd, void *pOpenInfo, HANDLE *hFile)
{ *hFile = NULL; return HHERR_CONNECTION_FAILED; }
int HHNET_SearchRecFileEX(HANDLE hSearch, void *pSearchRecFile) { return HHERR_CONNECTION_FAILED; }
int HHNET_ReadFirstFrame(HANDLE hFile, void *pBuffer, unsigned *validSize, int *unreadSize) { *validSize = 0; *unreadSize = 0; return HHERR_CONNECTION_FAILED; }
