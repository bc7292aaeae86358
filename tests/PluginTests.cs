/*
 * Checks the restack plugin against the stubs: the config file it writes and reads, the restack of
 * a player's items, the server and body checks, the shrine values set on start, and the refresh
 * cycle. The static constructor points the config folder at a fresh temporary directory and loads
 * the plugin once, so all tests share its hooks and its config file. Players and shrines come from
 * Host, and Host.Buy makes a purchase by closing the shrine and then calling AddShrineStack. Chat
 * and effects are checked through the console, where the stubs write them.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using RestackShrineBehaviour;
using RoR2;
using UnityEngine.Networking;
using Xunit;

// The hooks are static, as the game's are: the plugin is loaded once, on a first start, and the tests run one at a time.
public class PluginTests
{
    static readonly string configFile;
    static readonly ItemTier[] tiers = (ItemTier[])Enum.GetValues(typeof(ItemTier));

    static PluginTests()
    {
        // Must come before the plugin is built: BaseUnityPlugin's constructor combines ConfigPath
        // with the GUID, and a new folder means the file starts absent, so the defaults get
        // written.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        configFile = Path.Combine(Paths.ConfigPath, "com.brilavex.RestackShrineBehaviour.cfg");
        NetworkServer.active = true;
        new RestackShrineBehaviour.RestackShrineBehaviour().Awake();
    }

    static Config Read()
    {
        var config = new Config();
        // A new ConfigFile reads the file from disk, so the test's edits are seen.
        config.InitConfig(new ConfigFile(configFile));
        config.InitValues();
        return config;
    }

    static Interactor Player(params ItemIndex[] items)
    {
        Interactor player = Host.Player();
        foreach (ItemIndex item in items)
            player.GetComponent<CharacterBody>().master.inventory.GiveItem(item, 1);
        return player;
    }

    static int[] TierCounts(Inventory inventory) => tiers.Select(inventory.GetTotalItemCountOfTier).ToArray();

    [Fact]
    public void FirstStartWritesTheDefaultsAndTheUsersValuesAreReadByTheRules()
    {
        string text = File.ReadAllText(configFile);
        Assert.Contains("# Defines the maximum amount of times", text);
        Config config = Read();
        Assert.Equal((true, 10, 1.3f, 1.5f), (config.changeRestackBehaviour, config.maxPurchaseCount, config.costMultiplierPerPurchase, config.refreshDuration));

        // The expected false, 3, 2 and 2.25 come from the plugin's reading rules: the new texts
        // include a negative fraction for an integer and a multiplier that is not a number.
        File.WriteAllText(configFile, text.Replace("= True", "= false").Replace("= 10", "= -2.5").Replace("= 1.3", "= abc").Replace("= 1.5", "= 2.25"));
        config = Read();
        Assert.Equal((false, 3, 2f, 2.25f), (config.changeRestackBehaviour, config.maxPurchaseCount, config.costMultiplierPerPurchase, config.refreshDuration));
    }

    [Fact]
    public void RestackKeepsTheCountOfEachTierAndAnnouncesIt()
    {
        Interactor player = Player(ItemIndex.Syringe, ItemIndex.Syringe, ItemIndex.Hoof, ItemIndex.Missile, ItemIndex.Seed,
            ItemIndex.Clover, ItemIndex.Clover, ItemIndex.Talisman, ItemIndex.GoldOnHit, ItemIndex.LunarDagger, ItemIndex.Knurl, ItemIndex.Knurl, ItemIndex.ExtraLifeConsumed);
        Inventory inventory = player.GetComponent<CharacterBody>().master.inventory;
        int[] before = TierCounts(inventory);
        var output = new StringWriter();
        Console.SetOut(output);

        Host.Buy(Host.Shrine(), player);

        Assert.Equal(before, TierCounts(inventory));
        Assert.Equal(before.Sum(), inventory.itemAcquisitionOrder.Sum(inventory.GetItemCount));
        Assert.Contains("SHRINE_RESTACK_USE_MESSAGE (Player)", output.ToString());
        Assert.Contains("ShrineUseEffect", output.ToString());
    }

    [Fact]
    public void RestackOnAClientOrWithoutABodyChangesNoItems()
    {
        Interactor player = Player(ItemIndex.Syringe, ItemIndex.Bear, ItemIndex.Behemoth);
        Inventory inventory = player.GetComponent<CharacterBody>().master.inventory;
        var before = inventory.itemAcquisitionOrder.ToList();
        ShrineRestackBehavior shrine = Host.Shrine();
        // Start set the configured 10; with 1, a single counted purchase hides the symbol, so a
        // symbol that is still shown proves the client purchase was not counted.
        shrine.maxPurchaseCount = 1;
        NetworkServer.active = false;
        // Server mode is restored in finally because the flag is static and the other tests expect
        // it on.
        try { Host.Buy(shrine, player); }
        finally { NetworkServer.active = true; }
        Assert.Equal(before, inventory.itemAcquisitionOrder);
        Assert.True(shrine.symbolTransform.gameObject.activeSelf);

        Host.Buy(shrine, new UnityEngine.GameObject().AddComponent<Interactor>());
        Assert.False(shrine.symbolTransform.gameObject.activeSelf);
    }

    [Fact]
    public void StartSetsTheConfiguredShrineValues()
    {
        ShrineRestackBehavior shrine = Host.Shrine();
        Assert.Equal((10, 1.3f), (shrine.maxPurchaseCount, shrine.costMultiplierPerPurchase));
    }

    [Fact]
    public void ShrineReopensAfterTheRefreshAtTheMultipliedCostUntilTheMaxPurchaseCount()
    {
        ShrineRestackBehavior shrine = Host.Shrine();
        PurchaseInteraction purchase = shrine.GetComponent<PurchaseInteraction>();
        Interactor player = Player(ItemIndex.Syringe);
        var costs = new int[10];
        for (int i = 0; i < 10; i++)
        {
            Assert.True(shrine.symbolTransform.gameObject.activeSelf);
            Host.Buy(shrine, player);
            int steps = 0;
            for (; steps < 200 && !purchase.available; steps++)
                shrine.FixedUpdate();
            // 1.5 s of refresh at 0.02 s per step is 75 steps, with one more allowed for float
            // rounding; the tenth purchase reaches the maximum of 10, so the loop runs out at 200.
            Assert.InRange(steps, i < 9 ? 75 : 200, i < 9 ? 76 : 200);
            costs[i] = purchase.cost;
        }
        // Each cost is the previous one times 1.3, rounded up: 1.3 gives 2, 2.6 gives 3, 3.9 gives
        // 4, 5.2 gives 6.
        Assert.Equal(new[] { 2, 3, 4, 6 }, costs.Take(4));
        Assert.False(purchase.available);
        Assert.False(shrine.symbolTransform.gameObject.activeSelf);
    }
}
