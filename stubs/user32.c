/* Stand-in for Windows' user32.dll under Mono (mapped by the program's App.config for non-Windows only):
   there is no Windows desktop here, so no global shortcut is registered and no window is brought forward. */
int RegisterHotKey(void *hWnd, int id, unsigned int fsModifiers, unsigned int vk) { return 0; }
int UnregisterHotKey(void *hWnd, int id) { return 0; }
int SetForegroundWindow(void *hWnd) { return 0; }
