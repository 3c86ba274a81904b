/*
 * Stand-in for Windows' User32.dll, built as libUser32.so beside P2Config.exe
 * when P2Config is not built on Windows. It holds only SetForegroundWindow, which
 * P2Config calls to bring the open Event Viewer to the front. No window manager is
 * asked here (under Mono another process's MainWindowHandle is 0 anyway): the call
 * returns FALSE, as Windows does when it did not bring a window to the front.
 */
int SetForegroundWindow(void *hWnd)
{
    (void)hWnd;
    return 0;
}
