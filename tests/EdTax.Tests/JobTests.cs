/*
 * Drives the program headless against an ODBC database seeded from edel32.sql. The tests check the
 * main view model, the main window's combo boxes, the rows an update writes and the message
 * windows it opens. A derived app forces a desktop lifetime, so App builds the main window and its
 * view model as in a real run. Each test instance records the windows opened after it is
 * constructed, so message boxes can be found and read through their visible texts. The
 * display-rules test runs as a plain fact on the models alone.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dapper;
using EdTax.Models;
using EdTax.ViewModels;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(EdTax.Tests.JobTests))]

namespace EdTax.Tests;

/// <summary>
/// Runs the program's App headless under a classic desktop lifetime, each test on the reloaded stubs/edel32.sql.
/// </summary>
public class JobTests
{
    private class DesktopApp : App
    {
        public override void RegisterServices()
        {
            // The lifetime is set before base registration so that App's desktop-lifetime check
            // succeeds and a main window with its view model is created.
            ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime();
            base.RegisterServices();
        }
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<DesktopApp>()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions())
        .AfterPlatformServicesSetup(_ =>
        {
            using var db = Database();
            // The seed script runs after platform setup, before App's framework initialization, so
            // the view model loads the seeded groups and options.
            db.Execute(File.ReadAllText("edel32.sql"));
        });

    private readonly List<Window> _openedWindows = [];

    /// <summary>
    /// The class handler records every opened window, including the main window once it is shown,
    /// which is why the update test filters it out.
    /// </summary>
    public JobTests() =>
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (window, _) => _openedWindows.Add((Window)window!));

    private static OdbcConnection Database()
    {
        var connection = new OdbcConnection("DSN=EDEL32;");
        connection.Open();
        return connection;
    }

    /// <summary>
    /// The cast throws if the app is not running under a desktop lifetime.
    /// </summary>
    private static IClassicDesktopStyleApplicationLifetime Lifetime =>
        (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;

    /// <summary>
    /// Collects non-empty TextBox and TextBlock texts in visual-tree order, for example the message
    /// followed by the button caption.
    /// </summary>
    private static IEnumerable<string?> ShownTexts(Window box) =>
        box.GetVisualDescendants().Select(v => (v as TextBox)?.Text ?? (v as TextBlock)?.Text).Where(t => !string.IsNullOrEmpty(t));

    /// <summary>
    /// Each row reads ID, VATCODE, NDS and TAXSYSTEMNUM joined by spaces, so "3 C 20 2" is article
    /// 3 with code C, rate 20 and tax number 2.
    /// </summary>
    private static IEnumerable<string> Articles(OdbcConnection db) =>
        db.Query<string>("SELECT ID || ' ' || VATCODE || ' ' || NDS || ' ' || TAXSYSTEMNUM FROM ARTIKEL ORDER BY ID");

    [AvaloniaFact]
    public void Loading_lists_groups_and_options_with_every_group_on_leave_unchanged()
    {
        var vm = (MainWindowVm)Lifetime.MainWindow!.DataContext!;

        Assert.Equal(WindowState.Normal, vm.WindowState);
        Assert.Equal(["Продукты", "Напитки", "Бытовая химия"], vm.ArticleGroups.Select(g => g.Name));
        Assert.Equal(["-1 Не изменять -1", "0 Не назначено 99", "1 ОСН 1", "2 УСН 2"],
            vm.TaxOptions.Select(t => $"{t.Id} {t.Name} {t.TaxNumber}"));
        Assert.Equal(["-1 0 0", "101 A 22", "102 B 10"], vm.NdsOptions.Select(n => $"{n.Id} {n.VatCode} {n.NDS}"));
        Assert.All(vm.ArticleGroups, g =>
        {
            // Every group starts on the very same leave-unchanged instance at index 0 of both
            // option lists, not on a copy.
            Assert.Same(vm.TaxOptions[0], g.TaxSystem);
            Assert.Same(vm.NdsOptions[0], g.NdsType);
        });
    }

    [Fact]
    public void Display_rules_show_the_vat_code_and_draw_real_choices_bold()
    {
        var leaveNds = new NdsType { Id = -1, Name = "Не изменять", VatCode = "0" };
        var nds = new NdsType { Id = 102, Name = "НДС 10%", VatCode = "B", NDS = 10 };
        var leaveTax = new TaxSystem { Id = -1, Name = "Не изменять", TaxNumber = -1 };
        var notAssigned = new TaxSystem { Id = 0, Name = "Не назначено", TaxNumber = 99 };
        // The Id -1 entry is drawn normal, while real choices, including Id 0, are bold; the NDS
        // view name appends the VAT code in angle brackets.
        Assert.Equal(("Не изменять", FontWeight.Normal), (leaveNds.ViewName, leaveNds.FontWeight));
        Assert.Equal(("НДС 10% <B>", FontWeight.Bold), (nds.ViewName, nds.FontWeight));
        Assert.Equal((FontWeight.Normal, FontWeight.Bold), (leaveTax.FontWeight, notAssigned.FontWeight));

        var group = new ArticleGroupVm { NdsType = leaveNds, TaxSystem = leaveTax };
        var raised = new List<string?>();
        group.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        Assert.Equal((FontWeight.Normal, FontWeight.Normal), (group.NdsFontWeight, group.TaxFontWeight));
        group.NdsType = nds;
        group.TaxSystem = notAssigned;
        Assert.Equal((FontWeight.Bold, FontWeight.Bold), (group.NdsFontWeight, group.TaxFontWeight));
        // Setting NdsType or TaxSystem must also raise change notices for the derived font
        // weights, so bound boxes restyle.
        Assert.Contains(nameof(ArticleGroupVm.NdsFontWeight), raised);
        Assert.Contains(nameof(ArticleGroupVm.TaxFontWeight), raised);
    }

    [AvaloniaFact]
    public void Update_writes_the_picked_vat_into_articles_and_open_lines_and_the_tax_number_into_articles()
    {
        var window = Lifetime.MainWindow!;
        window.Show();
        var boxes = window.GetVisualDescendants().OfType<ComboBox>().ToList();
        // Index 2 picks the "102 B 10" NDS option, and index 3 on the fourth box picks tax system
        // "2 УСН 2" with tax number 2.
        boxes[0].SelectedIndex = 2;
        boxes[3].SelectedIndex = 3;
        // Only the two changed boxes turn bold; the other two still hold Id -1 entries.
        Assert.Equal([FontWeight.Bold, FontWeight.Normal, FontWeight.Normal, FontWeight.Bold],
            boxes.Take(4).Select(b => b.FontWeight));

        // The command is invoked directly rather than by simulating a click.
        window.GetVisualDescendants().OfType<Button>().Single(b => b.Content is "Обновить").Command!.Execute(null);

        using var db = Database();
        Assert.Equal(["1 B 10 99", "2 B 10 99", "3 C 20 2", "4 C 20 99", "101 A 22 99", "102 B 10 99", "103 C 20 99"],
            Articles(db));
        Assert.Equal(["1 B 10", "2 B 10", "3 C 20", "4 C 20", "5 C 20", "6 C 20"],
            db.Query<string>("SELECT ID || ' ' || VATCODE || ' ' || NDS FROM ACCOUNTCONTENT ORDER BY ID"));
        var status = Assert.Single(_openedWindows, w => w != window);
        Assert.Equal("Статус", status.Title);
        Assert.Equal(["Обновление выполнено", "OK"], ShownTexts(status));
    }

    [AvaloniaFact]
    public void Update_error_stops_at_the_failing_group_and_shows_the_error_instead_of_the_status()
    {
        var vm = (MainWindowVm)Lifetime.MainWindow!.DataContext!;
        vm.ArticleGroups[0].NdsType = vm.NdsOptions[2];
        vm.ArticleGroups[1].TaxSystem = vm.TaxOptions[3];
        using var db = Database();
        // Without ACCOUNTCONTENT the update fails on the first group that writes open lines.
        db.Execute("DROP TABLE ACCOUNTCONTENT");

        vm.UpdateArticlesNdsAndTaxCommand.Execute(null);

        // Article 3 keeps tax number 99, showing that group 1's tax change was never applied after
        // group 0 failed.
        Assert.Contains("3 C 20 99", Articles(db));
        var box = Assert.Single(_openedWindows);
        Assert.Equal("Ошибка", box.Title);
        Assert.Contains("accountcontent", ShownTexts(box).First());
        Assert.Equal(WindowState.Minimized, vm.WindowState);
    }

    [AvaloniaFact]
    public void Failed_connection_shows_the_error_and_closes_the_program()
    {
        var exited = false;
        Lifetime.Exit += (_, _) => exited = true;
        MainWindowVm vm;
        using (var db = Database())
        {
            // The limit makes the view model's own connection attempt fail, while this already
            // open connection stays usable.
            db.Execute("ALTER DATABASE edel32 CONNECTION LIMIT 0");
            try
            {
                vm = new MainWindowVm();
            }
            finally
            {
                // The finally block restores the unlimited limit so later tests can connect even
                // if the constructor throws.
                db.Execute("ALTER DATABASE edel32 CONNECTION LIMIT -1");
            }
        }

        Assert.Equal(WindowState.Minimized, vm.WindowState);
        Assert.Null(vm.ArticleGroups);
        var box = Assert.Single(_openedWindows);
        Assert.Equal("Ошибка", box.Title);
        var texts = ShownTexts(box).ToList();
        Assert.Equal(2, texts.Count);
        Assert.Contains("too many connections", texts[0]);
        Assert.False(exited);
        box.Close();
        // The program exits only after the error box is closed and pending dispatcher jobs have
        // run.
        Dispatcher.UIThread.RunJobs();
        Assert.True(exited);
    }
}
