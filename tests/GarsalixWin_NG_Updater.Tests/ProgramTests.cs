/*
 * Tests argument parsing and a console-mode check built through the program's own service
 * configuration.
 */
using Microsoft.Extensions.DependencyInjection;
using ObtaTro.Models;
using ObtaTro.Services.Updater;
using Xunit;

namespace ObtaTro.Tests;

public class ProgramTests
{
    [Fact]
    public async Task ConsoleCheck_OnMachineWithoutGarsalixWin_ReportsNotInstalled()
    {
        TestSetup.NewAppData();
        // Uses the real service graph, so the installed-app lookup is the program's own, not the
        // InstalledApps double.
        var services = new ServiceConfigurator(Arguments.Parse(["-c"])).Build();

        var result = await services.GetRequiredService<IUpdateCheckerService>().CheckAsync();

        Assert.Equal(ResultCode.NotInstalled, result?.Code);
    }

    [Fact]
    public void Parse_ReadsShortAndLongOptions()
    {
        // No arguments and a null array both give the default Arguments, compared by value
        // equality.
        Assert.Equal(new Arguments(), Arguments.Parse([]));
        Assert.Equal(new Arguments(), Arguments.Parse(null));

        var shortOptions = Arguments.Parse(["-c", "-s", "-f"]);
        Assert.True(shortOptions.IsConsoleMode && shortOptions.IsSilent && shortOptions.IsForce);

        var longOptions = Arguments.Parse(["--console", "--silent", "--force"]);
        Assert.True(longOptions.IsConsoleMode && longOptions.IsSilent && longOptions.IsForce);

        // An unknown option such as -x is ignored rather than rejected, and it sets no other flag.
        var consoleOnly = Arguments.Parse(["-c", "-x"]);
        Assert.True(consoleOnly.IsConsoleMode);
        Assert.False(consoleOnly.IsSilent || consoleOnly.IsForce);
    }
}
