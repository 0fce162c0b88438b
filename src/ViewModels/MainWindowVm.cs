/*
 * Loads article groups and the tax-system and VAT choice lists over ODBC when built, then writes
 * the choices picked per group back to the article tables when the update command runs. One
 * connection, opened in the constructor and kept until Dispose, serves every query. The window
 * starts minimized and is restored only after the connection opens and data loads. A failed open
 * or failed update shows a message box and then shuts the desktop application down. A shared flag
 * records connection state and suppresses the success message after a failed update.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dapper;
using EdTax.Models;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace EdTax.ViewModels;

public partial class MainWindowVm : ViewModelBase, IDisposable
{
    private readonly string _connectionString = "DSN=EDEL32;";
    private readonly IDbConnection _dbConnection;
    
    [ObservableProperty] private WindowState _windowState = WindowState.Minimized;
    [ObservableProperty] private ObservableCollection<ArticleGroupVm> _articleGroups;
    [ObservableProperty] private ObservableCollection<TaxSystem> _taxOptions;
    [ObservableProperty] private ObservableCollection<NdsType> _ndsOptions;

    private bool _isDatabaseConnected;
    
    private async void ShowExceptionErrorMessage(Exception ex)
    {
        var box = MessageBoxManager.GetMessageBoxStandard(
            "Ошибка", 
            ex.Message, 
            ButtonEnum.Ok, 
            Icon.Error, 
            windowStartupLocation: WindowStartupLocation.CenterScreen);
        
        // Outside a classic desktop lifetime the message is never shown and nothing shuts down;
        // otherwise the window is hidden, the box awaited, then the app ends.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime
                lifetime) return;
        WindowState = WindowState.Minimized;
        await box.ShowAsync();
        lifetime.Shutdown();
    }

    public MainWindowVm()
    {
        _dbConnection = new OdbcConnection(_connectionString);
        try
        {
            _dbConnection.Open();
            _isDatabaseConnected = true;
            
        }
        catch (OdbcException e)
        {
            ShowExceptionErrorMessage(e);
            
        }

        // After a failed open the error box runs without being awaited, and the collection fields
        // stay null.
        if (!_isDatabaseConnected)
        {
            return;
        }
        
        WindowState = WindowState.Normal;
        
        var articleGroups = _dbConnection.Query<ArticleGroup>(
            "SELECT * FROM ARTIKELGROUP WHERE ID > 0;").Select(x => new ArticleGroupVm{Id = x.Id, Name = x.Name, BaseContext = this});
        
        _articleGroups = new ObservableCollection<ArticleGroupVm>(articleGroups);

        // UNION adds an Id 0 row and the Id -1 no-change row; ORDER BY ID puts the lowest Id
        // first.
        var taxOptions = _dbConnection.Query<TaxSystem>(
            "SELECT ID, TaxNumber, Name FROM TAX_SYSTEMS UNION SELECT 0 AS ID, 99 AS TaxNumber, 'Не назначено' AS Name UNION SELECT -1 AS ID, -1 AS TaxNumber, 'Не изменять' AS Name  ORDER BY ID").ToList();
        
        _taxOptions = new ObservableCollection<TaxSystem>(taxOptions);

        // Active VAT articles all have Id > 0, so the -1 no-change row always sorts first.
        var ndsOptions = _dbConnection.Query<NdsType>(
            "SELECT VATCODE, NDS, NAME, ID from ARTIKEL where ID > 0 and SPARTEID = (select ID from SPARTE WHERE ACCOUNTTYPEID = 99) and STATEID = 1 UNION  SELECT  '0' as VatCode, 0 as NDS, 'Не изменять' as Name, -1 as ID ORDER BY ID; ").ToList();
        
        _ndsOptions = new ObservableCollection<NdsType>(ndsOptions);

        // Each group starts on the first option, so VAT stays unchanged by default, and tax does
        // too unless the table holds an Id below -1.
        foreach (var group in ArticleGroups)
        {
            group.TaxSystem = taxOptions.FirstOrDefault();
            group.NdsType = ndsOptions.FirstOrDefault();
        }
    }
    
    [RelayCommand]
    private void UpdateArticlesNdsAndTax()
    {
        try
        {
            foreach (var group in ArticleGroups)
            {
                if (group.NdsType != null && group.TaxSystem != null)
                {
                    if (group.NdsType.Id != -1)
                    {
                        // Dapper rewrites ?Name? into positional ODBC markers bound from the
                        // matching anonymous-object members; each statement commits itself, so
                        // groups done before an error stay written.
                        var articleSql = "update ARTIKEL set VATCode = ?VatCode?, nds = ?NDS?  where GROUPID=?Id?; commit work;";
                        var accountContentSql = "update ACCOUNTCONTENT set VATCode = ?VatCode?, nds = ?NDS?  where INVOICENUMBER = 0 and DateOfUsing >= '2025-01-01' and OPERATIONID = any(select ID from ARTIKEL where GROUPID = ?Id?); commit work;";
                        var ndsParameters = new { group.NdsType.VatCode, group.NdsType.NDS, group.Id };
                        
                        _dbConnection.Query(articleSql, ndsParameters);
                        _dbConnection.Query(accountContentSql, ndsParameters);
                    }

                    // The Id 0 option is written like any other, storing its TaxNumber.
                    if (group.TaxSystem.Id != -1)
                    {
                        var sql = "update ARTIKEL set TaxSystemNum = ?TaxNumber? where GROUPID=?Id?; commit work;";
                        _dbConnection.Query(sql, new { group.TaxSystem.TaxNumber, group.Id });
                    }
                }
            }
            
        }
        catch (Exception ex)
        {
            // Clearing the flag hides the success box below.
            ShowExceptionErrorMessage(ex);
            _isDatabaseConnected = false;
        }

        
        if (_isDatabaseConnected)
        {
            var box = MessageBoxManager.GetMessageBoxStandard(
                "Статус", 
                "Обновление выполнено", 
                ButtonEnum.Ok, 
                Icon.None, 
                windowStartupLocation: WindowStartupLocation.CenterScreen);

            box.ShowAsync();
        }
    }

    public void Dispose()
    {
        _dbConnection.Dispose();
    }
}
