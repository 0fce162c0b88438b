/*
 * Editable row for one article group, holding the tax and VAT choices picked for it. Changing
 * either choice raises a change notice for the matching font weight, so the view restyles it.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using EdTax.Models;

namespace EdTax.ViewModels;

public partial class ArticleGroupVm: ViewModelBase
{
    [ObservableProperty] 
    private MainWindowVm _baseContext;
    
    [ObservableProperty]
    private int _id;
    
    [ObservableProperty]
    private string _name;
    
    [ObservableProperty]
    private TaxSystem? _taxSystem;
    
    [ObservableProperty]
    private NdsType? _ndsType;

    /// <summary>
    /// Normal only for the -1 no-change entry; a null choice counts as bold.
    /// </summary>
    public FontWeight NdsFontWeight => _ndsType != null && _ndsType.Id == -1 ? FontWeight.Normal : FontWeight.Bold;
    
    public FontWeight TaxFontWeight => _taxSystem != null && _taxSystem.Id == -1 ? FontWeight.Normal : FontWeight.Bold;

    partial void OnTaxSystemChanged(TaxSystem? oldValue, TaxSystem? newValue)
    {
        OnPropertyChanged(nameof(TaxFontWeight));
    }

    partial void OnNdsTypeChanged(NdsType? oldValue, NdsType? newValue)
    {
        OnPropertyChanged(nameof(NdsFontWeight));
    }
}
