// Stand-in for Risk of Rain 2's own classes (RoR2): a few items of each tier, inventories, chat,
// effects and the Shrine of Order, with only the members that the plugin and the example call.
// Without a hook, the shrine does the game's own work in its plainest form.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex // three items of each tier, in the order of ItemTier, then one without a tier
    {
        None = -1,
        Syringe, Bear, Hoof, Missile, Feather, Seed, Behemoth, Clover, Talisman,
        LunarDagger, GoldOnHit, ShieldOnly, Knurl, BeetleGland, TitanGoldDuringTP, ExtraLifeConsumed,
        Count
    }

    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }

    public class ItemDef
    {
        public ItemTier tier;
    }

    public static class ItemCatalog
    {
        /// <summary>
        /// Tier is the index divided by three, so ExtraLifeConsumed (15) gets NoTier; the game
        /// returns its registered ItemDef instead.
        /// </summary>
        public static ItemDef GetItemDef(ItemIndex itemIndex) => new ItemDef { tier = (ItemTier)((int)itemIndex / 3) };
    }

    public class Inventory : MonoBehaviour
    {
        private readonly int[] itemStacks = new int[(int)ItemIndex.Count];
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();

        public int GetItemCount(ItemIndex itemIndex) => itemStacks[(int)itemIndex];

        public void GiveItem(ItemIndex itemIndex, int count)
        {
            if (!itemAcquisitionOrder.Contains(itemIndex))
                itemAcquisitionOrder.Add(itemIndex);
            itemStacks[(int)itemIndex] += count;
        }

        public int GetTotalItemCountOfTier(ItemTier itemTier) =>
            Enumerable.Range(0, itemStacks.Length).Where(i => ItemCatalog.GetItemDef((ItemIndex)i).tier == itemTier).Sum(i => itemStacks[i]);

        public void CopyItemsFrom(Inventory other)
        {
            other.itemStacks.CopyTo(itemStacks, 0);
            itemAcquisitionOrder.Clear();
            itemAcquisitionOrder.AddRange(other.itemAcquisitionOrder);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public Inventory inventory;
    }

    public class CharacterBody : MonoBehaviour
    {
        public CharacterMaster master;
    }

    public class Interactor : MonoBehaviour { }

    public static class Chat
    {
        public class SubjectFormatChatMessage
        {
            public GameObject subjectCharacterBodyGameObject;
            public string baseToken;
        }

        public static void SendBroadcastChat(SubjectFormatChatMessage message) =>
            Console.WriteLine($"Chat: {message.baseToken} ({message.subjectCharacterBodyGameObject.name})");
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation;
        public float scale;
        public Color color;
    }

    public class EffectManager
    {
        public static readonly EffectManager instance = new EffectManager();

        public void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Console.WriteLine($"Effect: {effectPrefab.name}");
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public int cost;
        public bool available = true;

        /// <summary>
        /// A plain setter here; the game's also marks the cost dirty for network sync.
        /// </summary>
        public int Networkcost { get => cost; set => cost = value; }

        public void SetAvailable(bool newAvailable) => available = newAvailable;
    }

    public class ShrineRestackBehavior : MonoBehaviour
    {
        public int maxPurchaseCount;
        public float costMultiplierPerPurchase;
        public Transform symbolTransform;
        private PurchaseInteraction purchaseInteraction;
        private int purchaseCount;
        private float refreshTimer;
        private bool waitingForRefresh;

        public void Start() => On.RoR2.ShrineRestackBehavior.CallStart(self =>
            self.purchaseInteraction = self.GetComponent<PurchaseInteraction>(), this);

        public void FixedUpdate() => On.RoR2.ShrineRestackBehavior.CallFixedUpdate(self =>
        {
            if (!self.waitingForRefresh)
                return;
            self.refreshTimer -= Time.fixedDeltaTime;
            if (self.refreshTimer <= 0f && self.purchaseCount < self.maxPurchaseCount)
            {
                self.purchaseInteraction.SetAvailable(true);
                self.purchaseInteraction.Networkcost = (int)(self.purchaseInteraction.cost * self.costMultiplierPerPurchase);
                self.waitingForRefresh = false;
            }
        }, this);

        /// <summary>
        /// Only counts and times the purchase; the game's own body also requires an active server,
        /// restacks the activator's inventory, broadcasts the use message and spawns the effect.
        /// </summary>
        public void AddShrineStack(Interactor interactor) => On.RoR2.ShrineRestackBehavior.CallAddShrineStack((self, activator) =>
        {
            self.waitingForRefresh = true;
            self.purchaseCount++;
            self.refreshTimer = 2f;
            if (self.purchaseCount >= self.maxPurchaseCount)
                self.symbolTransform.gameObject.SetActive(false);
        }, this, interactor);
    }
}
