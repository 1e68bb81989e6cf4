/*
 * Stand-in for Windows' USER32.DLL, built with gcc as a shared library named
 * USER32.DLL beside the programs that load the NORVAREN BHO (the example and
 * the tests). It keeps the registered window classes and a small tree of
 * windows: a class name, a text, a parent, the children in order, and the
 * foreground window. As in Windows, a window needs a registered class, and only
 * a WS_CHILD window is a child of the window given as its parent (any other is
 * a top-level window). It exports the calls that BHO.cs makes and the calls by
 * which the host registers classes and makes and changes the windows.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define MAX_WINDOWS 1024
#define MAX_CLASSES 64
#define MAX_NAME 256
#define GW_HWNDNEXT 2
#define GW_CHILD 5
#define WS_CHILD 0x40000000

/* Windows' WNDCLASSA; only the class name is kept. */
typedef struct
{
    uint32_t style;
    void *lpfnWndProc;
    int cbClsExtra;
    int cbWndExtra;
    void *hInstance;
    void *hIcon;
    void *hCursor;
    void *hbrBackground;
    const char *lpszMenuName;
    const char *lpszClassName;
} WNDCLASSA;

typedef struct
{
    char szClass[MAX_NAME];
    char szText[MAX_NAME];
    intptr_t hParent;
    intptr_t hFirstChild;
    intptr_t hNext;
} WINDOW;

static char g_classes[MAX_CLASSES][MAX_NAME];   /* atom n is g_classes[n - 1] */
static int g_classCount = 0;
static WINDOW g_windows[MAX_WINDOWS + 1];   /* handle n is g_windows[n]; 0 is no window */
static intptr_t g_count = 0;
static intptr_t g_foreground = 0;
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

static WINDOW *FindWindowOf(void *hWnd)
{
    intptr_t h = (intptr_t)hWnd;
    return (h > 0 && h <= g_count) ? &g_windows[h] : NULL;
}

static int CopyName(const char *src, char *dst, int nMaxCount)
{
    int len = 0;
    if (dst == NULL || nMaxCount <= 0)
    {
        return 0;
    }
    if (src != NULL)
    {
        len = (int)strlen(src);
        if (len > nMaxCount - 1)
        {
            len = nMaxCount - 1;
        }
        memcpy(dst, src, (size_t)len);
    }
    dst[len] = '\0';
    return len;
}

static int FindClass(const char *lpClassName)
{
    int i;
    for (i = 0; i < g_classCount; i++)
    {
        if (strcmp(g_classes[i], lpClassName) == 0)
        {
            return i + 1;
        }
    }
    return 0;
}

/* Registers a class name; gives its atom, or 0 where it is registered already. */
uint16_t RegisterClassA(const WNDCLASSA *lpWndClass)
{
    int atom = 0;

    pthread_mutex_lock(&g_lock);
    if (lpWndClass != NULL && lpWndClass->lpszClassName != NULL && g_classCount < MAX_CLASSES
        && FindClass(lpWndClass->lpszClassName) == 0)
    {
        CopyName(lpWndClass->lpszClassName, g_classes[g_classCount], MAX_NAME);
        atom = ++g_classCount;
    }
    pthread_mutex_unlock(&g_lock);
    return (uint16_t)atom;
}

/* Makes a window of a registered class: with WS_CHILD the last child of its parent, else a top-level one. */
void *CreateWindowExA(uint32_t dwExStyle, const char *lpClassName, const char *lpWindowName, uint32_t dwStyle,
                      int X, int Y, int nWidth, int nHeight, void *hWndParent, void *hMenu, void *hInstance, void *lpParam)
{
    WINDOW *pParent;
    intptr_t h = 0;

    pthread_mutex_lock(&g_lock);
    pParent = FindWindowOf(hWndParent);
    if (g_count < MAX_WINDOWS && lpClassName != NULL && FindClass(lpClassName) != 0
        && (hWndParent == NULL || pParent != NULL))
    {
        h = ++g_count;
        memset(&g_windows[h], 0, sizeof(WINDOW));
        CopyName(lpClassName, g_windows[h].szClass, MAX_NAME);
        CopyName(lpWindowName, g_windows[h].szText, MAX_NAME);
        if (pParent != NULL && (dwStyle & WS_CHILD) != 0)
        {
            g_windows[h].hParent = (intptr_t)hWndParent;
            if (pParent->hFirstChild == 0)
            {
                pParent->hFirstChild = h;
            }
            else
            {
                intptr_t hLast = pParent->hFirstChild;
                while (g_windows[hLast].hNext != 0)
                {
                    hLast = g_windows[hLast].hNext;
                }
                g_windows[hLast].hNext = h;
            }
        }
    }
    pthread_mutex_unlock(&g_lock);
    return (void *)h;
}

int SetWindowTextA(void *hWnd, const char *lpString)
{
    WINDOW *pWnd;

    pthread_mutex_lock(&g_lock);
    pWnd = FindWindowOf(hWnd);
    if (pWnd != NULL)
    {
        CopyName(lpString, pWnd->szText, MAX_NAME);
    }
    pthread_mutex_unlock(&g_lock);
    return pWnd != NULL;
}

int SetForegroundWindow(void *hWnd)
{
    int bDone;

    pthread_mutex_lock(&g_lock);
    bDone = FindWindowOf(hWnd) != NULL;
    if (bDone)
    {
        g_foreground = (intptr_t)hWnd;
    }
    pthread_mutex_unlock(&g_lock);
    return bDone;
}

void *GetForegroundWindow(void)
{
    intptr_t h;

    pthread_mutex_lock(&g_lock);
    h = g_foreground;
    pthread_mutex_unlock(&g_lock);
    return (void *)h;
}

/* GW_CHILD gives the first child, GW_HWNDNEXT the next sibling. */
void *GetWindow(void *hWnd, unsigned int uCmd)
{
    WINDOW *pWnd;
    intptr_t h = 0;

    pthread_mutex_lock(&g_lock);
    pWnd = FindWindowOf(hWnd);
    if (pWnd != NULL && uCmd == GW_CHILD)
    {
        h = pWnd->hFirstChild;
    }
    else if (pWnd != NULL && uCmd == GW_HWNDNEXT)
    {
        h = pWnd->hNext;
    }
    pthread_mutex_unlock(&g_lock);
    return (void *)h;
}

int GetClassNameA(void *hWnd, char *lpClassName, int nMaxCount)
{
    WINDOW *pWnd;
    int len = 0;

    pthread_mutex_lock(&g_lock);
    pWnd = FindWindowOf(hWnd);
    if (pWnd != NULL)
    {
        len = CopyName(pWnd->szClass, lpClassName, nMaxCount);
    }
    pthread_mutex_unlock(&g_lock);
    return len;
}

int GetWindowTextA(void *hWnd, char *lpString, int nMaxCount)
{
    WINDOW *pWnd;
    int len = 0;

    pthread_mutex_lock(&g_lock);
    pWnd = FindWindowOf(hWnd);
    if (pWnd != NULL)
    {
        len = CopyName(pWnd->szText, lpString, nMaxCount);
    }
    else
    {
        CopyName(NULL, lpString, nMaxCount);
    }
    pthread_mutex_unlock(&g_lock);
    return len;
}
