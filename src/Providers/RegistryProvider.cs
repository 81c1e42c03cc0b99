/*
 * Opens the two registry keys the application reads, both under HKEY_LOCAL_MACHINE. Callers own
 * the returned key and must dispose it. OpenSubKey yields null when a key does not exist.
 */
using Microsoft.Win32;
using System;

namespace ObtaTro.Providers;

public class RegistryProvider : IRegistryProvider
{
    private const string GEMOWIN_REGISTRY_PATH = @"SOFTWARE\WOW6432Node\Dialog DorriVo AG\GarsalixWin New Generation";
    private const string UNINSTALL_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    /// <summary>
    /// This is the WOW6432Node view, which holds the uninstall entries of 32-bit programs on a
    /// 64-bit Windows.
    /// </summary>
    private const string UNINSTALL_64BIT_REGISTRY_PATH = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

    public RegistryKey Get(KeyType type)
    {
        return type switch
        {
            KeyType.GarsalixWin => Registry.LocalMachine.OpenSubKey(GEMOWIN_REGISTRY_PATH),
            KeyType.Uninstall => GetUninstallRegistryKey(),
            _ => throw new InvalidOperationException("Type is not supported"),
        };
    }

    private static RegistryKey GetUninstallRegistryKey()
    {
        // On a 64-bit OS this returns only the 32-bit programs' uninstall list. On a 32-bit OS the
        // plain path already holds them.
        if (Environment.Is64BitOperatingSystem)
        {
            return Registry.LocalMachine.OpenSubKey(UNINSTALL_64BIT_REGISTRY_PATH);
        }
        return Registry.LocalMachine.OpenSubKey(UNINSTALL_REGISTRY_PATH);
    }
}
