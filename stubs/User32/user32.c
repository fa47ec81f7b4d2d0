/*
 * Stand-in for Windows' User32 SendMessage, so that IPC_COPYDATA runs under Mono on Linux
 * (built as libUser32.so by the tests project). It plays the IDE window that receives
 * WM_COPYDATA: it prints what arrived as one line on standard output and answers with
 * cbData, the number of bytes it was handed. On Windows the real User32 is used.
 */
#include <stdio.h>
#include <stdint.h>

#define WM_COPYDATA 0x4A

/* as IPC_COPYDATA.COPYDATASTRUCT marshals it */
typedef struct
{
    intptr_t dwData;
    int32_t cbData;
    char *lpData;
} COPYDATASTRUCT;

int SendMessage(int hWnd, int Msg, int wParam, COPYDATASTRUCT *lParam)
{
    if (Msg != WM_COPYDATA)
    {
        return 0;
    }
    printf("WM_COPYDATA to %d from %d: dwData %ld, cbData %d, \"%s\"\n",
           hWnd, wParam, (long)lParam->dwData, lParam->cbData, lParam->lpData);
    fflush(stdout);
    return lParam->cbData;
}
