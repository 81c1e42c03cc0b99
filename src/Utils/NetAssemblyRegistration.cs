/*
 * Registers and unregisters .NET assemblies for COM by running RegAsm.exe silently. The executable
 * is located once, when the object is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObtaTro.Utils;

public class NetAssemblyRegistration
{
    private readonly string _regasmPath;

    public NetAssemblyRegistration()
    {
        // Failing here means no instance can exist without a usable RegAsm path.
        _regasmPath = GetRegasmPath() ?? throw new FileNotFoundException("Regasm.exe konnte nicht gefunden werden.");
    }

    private string GetRegasmPath()
    {
        var winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        var possiblePaths = new List<string> { 
            @"Microsoft.NET\Framework\v4.0.30319\RegAsm.exe",
            @"Microsoft.NET\Framework64\v2.0.50727\RegAsm.exe",
            @"Microsoft.NET\Framework\v2.0.50727\RegAsm.exe",
            @"Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe"};
        // The first existing entry in list order wins, so the 32-bit .NET 4 RegAsm is preferred
        // whenever it is present, even on a 64-bit system.
        var regasmPath = possiblePaths.Where(x =>
        {
            var fileName = Path.Combine(winDir, x);
            return File.Exists(fileName);
        }).FirstOrDefault();
        // Example: with winDir C:\Windows and only the Framework64 v2 file present, this returns
        // C:\Windows\Microsoft.NET\Framework64\v2.0.50727\RegAsm.exe.
        return regasmPath is null ? null : Path.Combine(winDir, regasmPath);
    }

    public int Register(string fileName)
    {
        if (!File.Exists(fileName))
        {
            throw new FileNotFoundException("Die Datei wurde nicht gefunden: " + fileName);
        }
        // /tlb also exports and registers a type library, and /codebase records the assembly's
        // file path in the registry. The returned value is RegAsm's exit code.
        return RunRegasm("/s /tlb /codebase \"" + fileName + "\"");
    }

    public int Unregister(string fileName)
    {
        if (!File.Exists(fileName))
        {
            throw new FileNotFoundException("Die Datei wurde nicht gefunden: " + fileName);
        }
        return RunRegasm("/s /unregister \"" + fileName + "\"");
    }

    private int RunRegasm(string args)
    {
        return ProcessRunner.RunWait(_regasmPath, args);
    }
}
