using JalbeDex.ApplicationCore.Configurations;
using System;
using System.Linq;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;

/// <summary>
/// 모든 주문북 어댑터가 공유하는 공유 상태와 중앙 정렬 액션을 관리합니다.
/// </summary>
public class SharedOrderBookAdapter
{
    /// <summary>
    /// A single process-wide instance is created on the first call to Instance; configurations
    /// passed in later calls are ignored.
    /// </summary>
    private static SharedOrderBookAdapter? _instance;
    private readonly AppConfiguration _appConfiguration; 

    public static SharedOrderBookAdapter Instance(AppConfiguration appConfiguration)
    {
        return _instance ??= new SharedOrderBookAdapter(appConfiguration);
    }

    /// <summary>
    /// 현재 활성화된 모든 OB 어댑터 인스턴스를 추적하여 동시 업데이트 대상 열거에 사용합니다.
    /// </summary>
    private readonly object _adaptersLock = new();
    /// <summary>
    /// Guarded by _adaptersLock because adapters may register, unregister and be enumerated from
    /// different threads.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<OrderBookAdapter> _adapters = new();

    public SharedOrderBookAdapter(AppConfiguration appConfiguration)
    {
        _appConfiguration = appConfiguration;
    }

    private Action? _onCenteringOrderBook;

    /// <summary>
    /// 활성화된 모든 주문북 어댑터를 대상으로 중앙 정렬을 수행합니다.
    /// </summary>
    public Action? OnCenteringOrderBook
    {
        get => _onCenteringOrderBook;
        set => _onCenteringOrderBook = value;
    }

    /// <summary>
    /// 강제 중앙 정렬 명시 플래그입니다.
    /// </summary>
    public bool IsForcedCentering;

/// <summary>
/// Adding the same adapter twice has no effect, because the set ignores duplicates.
/// </summary>
public void Register(OrderBookAdapter adapter)
    {
        lock (_adaptersLock)
        {
            _adapters.Add(adapter);
        }
    }

    public void Unregister(OrderBookAdapter adapter)
    {
        lock (_adaptersLock)
        {
            _adapters.Remove(adapter);
        }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can iterate it while adapters register or
    /// unregister.
    /// </summary>
    public System.Collections.Generic.List<OrderBookAdapter> SnapshotAdapters()
    {
        lock (_adaptersLock)
        {
            return _adapters.ToList();
        }
    }
}
