/*
 * Stand-in for the user32 and gdi32 entry points the Windows Forms code calls (ReleaseCapture,
 * SendMessage, AddFontMemResourceEx), which Mono and libgdiplus do not have. Built with gcc as
 * libimportaxml_win32.so when not building on Windows, and mapped by the dllmap entries in
 * DataAccessTemplate.WinForms.dll.config and ImportaXML.exe.config.
 *
 * - AddFontMemResourceEx: the font is already in the PrivateFontCollection that libgdiplus draws
 *   with, so there is nothing more to register; it reports one font added and a handle for it.
 * - ReleaseCapture: Mono's Windows Forms keeps no native capture here; it reports success.
 * - SendMessage: there is no native window procedure to deliver to (the window manager moves the
 *   window, not this call); it reports the message as handled with 0.
 */
#include <stdint.h>

static int fuentes;

void *AddFontMemResourceEx(void *pbFont, uint32_t cbFont, void *pdv, uint32_t *pcFonts)
{
    if (pbFont == 0 || cbFont == 0)
        return 0;
    if (pcFonts)
        *pcFonts = 1;
    return (void *)(intptr_t)++fuentes;
}

int ReleaseCapture(void)
{
    return 1;
}

intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    return 0;
}
