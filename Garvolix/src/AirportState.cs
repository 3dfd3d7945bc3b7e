
/// <summary>
/// Holds the airport's saved state: whether it is open, when the hotel reward was last collected,
/// the orders with their index counters, the shipped order's index, a completed total and the
/// celebrities' states. Orders are addressed by their position in the list, so ShippedOrderIndex
/// and GetOrder depend on the list keeping its order, and NO_ORDER marks that nothing is shipped.
/// Encode and Decode persist every field, with celebrities written item by item into an array.
/// </summary>
public class AirportState : IMultiSerializable, IEncodable, IDecodable
{
    /// <summary>
    /// Sentinel index; GetOrder returns null for it as for any negative index.
    /// </summary>
    public const int NO_ORDER = -1;

    public bool AirportOpened;

    public long LastTimeHotelRewardCollected;

    public System.Collections.Generic.List<AirportOrderData> Orders = new System.Collections.Generic.List<AirportOrderData>();
    public int OrderIndex;
    public int TimedOrderIndex;

    public int ShippedOrderIndex = NO_ORDER;

    public int TotalOrdersCompleted;

    /// <summary>
    /// Celebrities that came through the airport, with their stage progress and ongoing order.
    /// </summary>
    public System.Collections.Generic.List<CelebrityState> Celebrities = new System.Collections.Generic.List<CelebrityState>();

    /// <summary>
    /// The celebrities that have an ongoing order.
    /// </summary>
    public System.Collections.Generic.List<CelebrityState> ActiveCelebrities
    {
        // Builds a new list on each read, so adding to or removing from the result leaves
        // Celebrities unchanged.
        get { return Celebrities.FindAll(celebrity => celebrity.OngoingOrder != null); }
    }

    public AirportState()
    { }

    public AirportOrderData ShippedOrder
    {
        // Null when the index is NO_ORDER or past the end of Orders.
        get { return GetOrder(ShippedOrderIndex); }
    }

    public void OpenAirport()
    {
        AirportOpened = true;
    }

    public void MarkRewardCollected(long time)
    {
        LastTimeHotelRewardCollected = time;
    }

    public int CountTimedOrders()
    {
        int count = 0;
        for (int i = 0; i < Orders.Count; i++)
        {
            // An order counts as timed when its OrderEndTime is above zero.
            if (Orders[i].IsTimed)
                count++;
        }

        return count;
    }

    public int CountStandardOrders()
    {
        int count = 0;
        for (int i = 0; i < Orders.Count; i++)
        {
            if (!Orders[i].IsTimed)
                count++;
        }

        return count;
    }

    public int GetOrderIndex(AirportOrderData order)
    {
        // AirportOrderData defines no equality operator, so this matches by reference and a
        // separate order with equal fields yields -1.
        return Orders.FindIndex(o => o == order);
    }

    public AirportOrderData GetOrder(int index)
    {
        // Both ends are checked: with three orders, index 3 or -1 gives null.
        if (Orders.Count <= index || index < 0)
            return null;

        return Orders[index];
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("orderIndex", OrderIndex);
        coder.Add("timedOrderIndex", TimedOrderIndex);
        coder.Add("airportOpened", AirportOpened);
        coder.Add("orders", Orders);

        coder.Add("shippedOrderIndex", ShippedOrderIndex);

        coder.Add("lastTimeHotelRewardCollected", LastTimeHotelRewardCollected);

        coder.Add("totalOrdersCompleted", TotalOrdersCompleted);

        // Each celebrity is added to a newly created array encoder, which is then stored under its
        // key.
        IEncoder celebrities = coder.CreateArray();
        foreach (CelebrityState celebrity in Celebrities)
        {
            celebrities.Add(celebrity);
        }
        coder.Add("celebrities", celebrities);
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("orderIndex", out OrderIndex, 0);
        coder.Get("timedOrderIndex", out TimedOrderIndex, 0);
        coder.Get("airportOpened", out AirportOpened, false);
        coder.Get("orders", out Orders);

        // A missing key falls back to NO_ORDER, not to index 0.
        coder.Get("shippedOrderIndex", out ShippedOrderIndex, NO_ORDER);

        coder.Get("lastTimeHotelRewardCollected", out LastTimeHotelRewardCollected, 0L);

        coder.Get("totalOrdersCompleted", out TotalOrdersCompleted, 0);

        System.Collections.Generic.List<CelebrityState> celebrities;
        // When the key is absent, Celebrities keeps its current list.
        if (coder.Get("celebrities", out celebrities))
        {
            Celebrities = celebrities;
        }

        return true;
    }
}
