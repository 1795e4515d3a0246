/*
 * Stand-in for Wintab32.dll, the tablet interface that a tablet's driver installs. No driver or
 * device is to be had here, so this library answers as an installed driver does: WTInfoA returns
 * non-zero. Built as libWintab32.so and put beside the installer's exe, where Mono finds it for
 * Wintab32.dll, it makes a tablet present; without it there is none.
 *
 *   gcc -shared -fPIC -o libWintab32.so wintab.c
 */
unsigned int WTInfoA(unsigned int wCategory, unsigned int nIndex, void *lpOutput)
{
    (void)wCategory;
    (void)nIndex;
    (void)lpOutput;
    return 1;
}
