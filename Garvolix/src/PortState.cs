/*
 * Saved state of a port: its list of orders, the OrdersToGold and OrdersToToken counters, the
 * current order index and the index of the shipped order. ShippedOrder and GetOrder turn indices
 * back into orders, and Encode and Decode carry every field through saves.
 */
using System;
using System.Collections.Generic;

public class PortState : IMultiSerializable {
    public List<PortOrderData> Orders { get; private set; }
    public const int NO_ORDER = -1;

    public int OrdersToGold;
    public int OrdersToToken;
    public int OrderIndex;
    /// <summary>
    /// NO_ORDER (-1) means nothing is shipped; GetOrder maps it, like any index outside 0..Count-1,
    /// to null.
    /// </summary>
    public int ShippedOrderIndex = NO_ORDER;

    public PortState() {
        Orders = new List<PortOrderData>();
    }

    public PortOrderData ShippedOrder {
        get {
            return GetOrder(ShippedOrderIndex);
        }
    }

    public List<string> GetUsedDestinations() {
        List<string> destinations = new List<string>(Orders.Count);
        for (int i = 0; i < Orders.Count; i++)
            destinations.Add(Orders[i].Destination);

        return destinations;
    }

    public int GetOrderIndex(PortOrderData order) {
        // Returns -1 when no order matches, the same value as NO_ORDER.
        return Orders.FindIndex(o => o == order);
    }

    public PortOrderData GetOrder(int index) {
        if (Orders.Count <= index || index < 0) {
            return null;
        }

        return Orders[index];
    }

    public void Encode(IEncoder coder) {
        coder.Add("orders", Orders);
        coder.Add("orderIndex", OrderIndex);
        coder.Add("ordersToGold", OrdersToGold);
        coder.Add("ordersToToken", OrdersToToken);
        coder.Add("shippedOrderIndex", ShippedOrderIndex);
    }

    public bool Decode(IDecoder coder) {
        List<PortOrderData> orderData;
        coder.Get("orders", out orderData);

        // A null result keeps the current list, which starts empty, so Decode never sets Orders to
        // null.
        if (orderData != null) {
            Orders = orderData;
        }

        coder.Get("orderIndex", out OrderIndex, 0);
        coder.Get("ordersToGold", out OrdersToGold, 0);
        coder.Get("ordersToToken", out OrdersToToken, 0);
        coder.Get("shippedOrderIndex", out ShippedOrderIndex, NO_ORDER);
        return true;
    }
}
