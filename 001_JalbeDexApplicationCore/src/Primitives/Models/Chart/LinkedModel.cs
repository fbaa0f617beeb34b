/*
 * Chart link entry whose Name raises change notifications. Name shows a fixed label chosen from
 * the LinkType until a display symbol is set; after that it shows "symbol @ exchange". Set
 * ExchangeType before the symbol, because the exchange is copied into the name only at that
 * moment.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// Represents a model that can be linked to various trading or chart visualization instances.
/// </summary>
public class LinkedModel
: NotifyPropertyChangedBase
{
	private readonly string _state;
	private string? _name;
	private string? _displaySymbol;
	public bool Taken { get; set; } = false;
	public LinkType LinkType { get; }

	public string Name
	{
		// _name wins when set; clearing the symbol sets _name to null, so Name falls back to the
		// constructor's label.
		get => _name ?? _state;
		private set => SetProperty(ref _name, value);
	}

	public CommonExchangeType? ExchangeType { get; set; }

	public string? DisplaySymbol
	{
		get => _displaySymbol;
		private set
		{
			_displaySymbol = value;
			_name = value is not null ? $"{_displaySymbol} @ {ExchangeType}" : null;
			OnPropertyChanged(nameof(Name));
		}
	}

	/// <summary>
	/// Same effect as the DisplaySymbol setter. For example, "ABC" with ExchangeType X gives Name
	/// "ABC @ X"; null restores the label.
	/// </summary>
	public void SetDisplaySymbol(string? newSymbol)
	{
		DisplaySymbol = newSymbol;
		_name = newSymbol is not null ? $"{newSymbol} @ {ExchangeType}" : null;
		OnPropertyChanged(nameof(Name));
	}

	public LinkedModel(LinkType linkType)
	{
		// The second assignment overrides the first for LinkAuto, so None gives "No Link",
		// LinkAuto gives "Add Link & Set Current", and any other value gives "Add Link".
		_state = linkType == LinkType.None
			? "No Link"
			: "Add Link";
		_state = linkType == LinkType.LinkAuto
			? "Add Link & Set Current"
			: _state;

		LinkType = linkType;
	}
}
