// The host's part, as BepInEx and the game do it: starts the plugin, gives a player the items named on
// the command line and buys at one Shrine of Order whenever it is available, until it no longer re-opens.
using System;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

public static class Host
{
    public static void Main(string[] args)
    {
        // Set before the plugin starts, since a restack on an inactive server leaves the items
        // unchanged.
        NetworkServer.active = true;
        // Awake registers the hooks, so it has to run before any shrine is made for Start to pass
        // through them.
        new RestackShrineBehaviour.RestackShrineBehaviour().Awake();
        Interactor player = Player();
        Inventory inventory = player.GetComponent<CharacterBody>().master.inventory;
        foreach (string name in args)
        {
            // TryParse also accepts numbers, None and Count; the range check keeps only real
            // items.
            if (Enum.TryParse(name, true, out ItemIndex item) && item > ItemIndex.None && item < ItemIndex.Count)
                inventory.GiveItem(item, 1);
            else
                Console.WriteLine($"Unknown item {name}: skipped");
        }
        ShrineRestackBehavior shrine = Shrine();
        PurchaseInteraction purchase = shrine.GetComponent<PurchaseInteraction>();
        Console.WriteLine("Items: " + Items(inventory));
        for (int purchases = 1; purchase.available; purchases++)
        {
            Buy(shrine, player);
            Console.WriteLine($"Purchase {purchases}: " + Items(inventory));
            // 3000 steps of 0.02 s are 60 s of game time, far more than any refresh, so a shrine
            // still closed afterwards is taken as done.
            for (int step = 0; step < 3000 && !purchase.available; step++)
                shrine.FixedUpdate();
            Console.WriteLine($"  shrine {(purchase.available ? "re-opens" : "stays closed")} at cost {purchase.cost}, symbol {(shrine.symbolTransform.gameObject.activeSelf ? "shown" : "hidden")}");
        }
    }

    public static Interactor Player()
    {
        var body = new GameObject("Player").AddComponent<CharacterBody>();
        body.master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
        body.master.inventory = body.master.gameObject.AddComponent<Inventory>();
        return body.gameObject.AddComponent<Interactor>();
    }

    // A Shrine of Order with a starting cost of 1 and the game's own values, started as the game starts it.
    public static ShrineRestackBehavior Shrine()
    {
        var shrine = new GameObject("ShrineRestack").AddComponent<ShrineRestackBehavior>();
        shrine.gameObject.AddComponent<PurchaseInteraction>().cost = 1;
        shrine.maxPurchaseCount = 1;
        shrine.costMultiplierPerPurchase = 2f;
        shrine.symbolTransform = new GameObject("Symbol").transform;
        // Start runs after the fields are set, so the plugin's Start hook can replace the count
        // and multiplier with the configured ones.
        shrine.Start();
        return shrine;
    }

    public static void Buy(ShrineRestackBehavior shrine, Interactor player)
    {
        // Closing the shrine first, as a purchase does, lets the host wait in FixedUpdate until
        // the refresh re-opens it.
        shrine.GetComponent<PurchaseInteraction>().SetAvailable(false);
        shrine.AddShrineStack(player);
    }

    private static string Items(Inventory inventory) => string.Join(", ", inventory.itemAcquisitionOrder
        .Select(item => $"{item} x{inventory.GetItemCount(item)} ({ItemCatalog.GetItemDef(item).tier})"));
}
