/*
 * Fills Orders with display rows from the first page of orders. It reloads when the UI language
 * changes so that localized names and statuses follow. Cancelling an order calls the API and
 * reloads. The language subscription made in the constructor is removed in Back.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelraNex.Services;
using PelraNex.Services.Api;

namespace PelraNex.ViewModels;

public sealed partial class OrdersViewModel : ViewModelBase
{
    /// <summary>
    /// Status holds localized text rather than the raw value; Pending marks "pending" and "paying"
    /// orders.
    /// </summary>
    public sealed record OrderRow(string Id, string Package, string Amount, string Status, string Created, bool Pending);

    public ObservableCollection<OrderRow> Orders { get; } = new();

    [ObservableProperty] private bool _loading;
    [ObservableProperty] private string? _message;

    private readonly HomeViewModel _home;

    public OrdersViewModel(HomeViewModel home)
    {
        _home = home;
        Loc.Instance.LanguageChanged += OnLanguageChanged;
        _ = LoadAsync();
    }

    private void OnLanguageChanged(object? sender, EventArgs e) => _ = LoadAsync();

    [RelayCommand]
    private async Task LoadAsync()
    {
        Loading = true;
        try
        {
            // Requests page 1 with 50 per page; later orders are not shown.
            var data = await AppServices.Instance.Api.OrdersAsync(1, 50);
            // Cleared only after a successful response, so a failed request leaves the previous
            // rows in place.
            Orders.Clear();
            if (data["orders"] is JsonArray arr)
            {
                foreach (var node in arr)
                {
                    // 套餐名在列表里不返回,取下单快照(字符串化的 JSON,要再解析一次)。
                    string package = Loc.T("orders.package");
                    try
                    {
                        // The snapshot may be a JSON string that is parsed again, or already an
                        // object; any failure keeps the localized fallback name.
                        var snapNode = node?["order_snapshot"];
                        if (snapNode is JsonValue v && v.TryGetValue<string>(out var s))
                            snapNode = JsonNode.Parse(s);
                        package = Json.StrOrNull(snapNode, "package_name") ?? package;
                    }
                    catch { }

                    var status = Json.Str(node, "status");
                    // Uses the original amount when the paid amount is zero or less, e.g. paid 0
                    // and original 9.9 shows 9.9.
                    double amt = Json.Double(node, "paid_amount") > 0 ? Json.Double(node, "paid_amount") : Json.Double(node, "original_amount");
                    string created;
                    if (DateTimeOffset.TryParse(Json.Str(node, "created_at"), out var dto))
                    {
                        created = dto.LocalDateTime.ToString("yyyy-MM-dd HH:mm");
                    }
                    else created = "";

                    Orders.Add(new OrderRow(
                        Json.Str(node, "id"),
                        package,
                        $"{amt:0.##} {Json.Str(node, "currency").ToUpperInvariant()}".Trim(),
                        StatusText(status),
                        created,
                        status == "pending" || status == "paying"));
                }
            }
            Message = Orders.Count == 0 ? Loc.T("orders.empty") : null;
        }
        catch (ApiException ex) { Message = ex.Message; }
        finally
        {
            Loading = false;
        }
    }

    private static string StatusText(string status) => status switch
    {
        "pending" or "paying" => Loc.T("orders.pending"),
        "completed" => Loc.T("orders.completed"),
        "cancelled" => Loc.T("orders.cancelled"),
        _ => status,
    };

    [RelayCommand]
    private async Task CancelAsync(OrderRow row)
    {
        try
        {
            await AppServices.Instance.Api.CancelOrderAsync(row.Id);
            // Reloads so the row's new status comes from the server.
            await LoadAsync();
        }
        catch (ApiException ex) { Message = ex.Message; }
    }

    [RelayCommand]
    private void Back()
    {
        Loc.Instance.LanguageChanged -= OnLanguageChanged;
        _home.CloseSubPage();
    }
}
