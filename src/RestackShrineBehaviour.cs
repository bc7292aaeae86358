/*
 * Reworks the Shrine of Order interaction through On hooks on ShrineRestackBehavior, reading and
 * writing its private fields by reflection. Awake reads the config, then registers only the hooks
 * whose settings differ from the values it compares against: a replacement AddShrineStack that
 * rerolls each tier item by item, a Start hook that overrides purchase limit and cost multiplier,
 * and a FixedUpdate replacement that raises the cost on refresh. The replacement AddShrineStack
 * relies on the tier lists filled beforehand, and it hands off to FixedUpdate through the shared
 * waitingForRefresh, refreshTimer and purchaseCount fields.
 */
using BepInEx;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RestackShrineBehaviour
{
    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin("com.brilavex.RestackShrineBehaviour", "RestackShrineBehaviour", "1.0.1")]
    public class RestackShrineBehaviour : BaseUnityPlugin
    {
        /// <summary>
        /// These are per-tier pools of item indices, filled by InitalizeItemLists and read by
        /// GiveItems when drawing random replacements.
        /// </summary>
        public List<ItemIndex> tier1Items = new List<ItemIndex>();
        public List<ItemIndex> tier2Items = new List<ItemIndex>();
        public List<ItemIndex> tier3Items = new List<ItemIndex>();
        public List<ItemIndex> lunarItems = new List<ItemIndex>();
        public List<ItemIndex> bossItems = new List<ItemIndex>();
        private Config config = new Config();


        public void Awake()
        {
            // Config here is the BepInEx ConfigFile inherited from BaseUnityPlugin, not the local
            // Config class.
            config.InitConfig(Config); 
            config.InitValues();
            if(config.changeRestackBehaviour)
            {
                // The lists must be filled before the hook can fire, since GiveItems draws from
                // them.
                InitalizeItemLists();
                HookShrineRestack(config.refreshDuration);
            }

            // Base values are overridden when either setting differs from 2 and 1, and the cost
            // hook below is needed only when the multiplier changes.
            if (config.costMultiplierPerPurchase != 2f 
                || config.maxPurchaseCount != 1)
            {
                ShrineBaseValues(config.maxPurchaseCount, config.costMultiplierPerPurchase);
            }

            if(config.costMultiplierPerPurchase != 2f)
            {
                HookCostMultiplier();
            }

        }
        public void ShrineBaseValues(int maxCount, float costMultiplier)
        {
            On.RoR2.ShrineRestackBehavior.Start += (orig, self) =>
            {
                // The original Start runs first, so these assignments overwrite whatever it set.
                orig(self);

                self.maxPurchaseCount = maxCount;
                self.costMultiplierPerPurchase = costMultiplier;

            };
        }

        public void HookCostMultiplier()
        {
            // orig is never called, so this replaces FixedUpdate entirely: while waitingForRefresh
            // is set it counts refreshTimer down each fixed step, and once the timer reaches zero
            // with purchases remaining it reopens the shrine at the raised cost.
            On.RoR2.ShrineRestackBehavior.FixedUpdate += (orig, self) =>
            {
                bool waitingForRefresh = (bool)typeof(ShrineRestackBehavior).GetField("waitingForRefresh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(self);
                if (waitingForRefresh)
                {
                    FieldInfo refreshTimerField = typeof(ShrineRestackBehavior).GetField("refreshTimer", BindingFlags.NonPublic | BindingFlags.Instance);
                    float refreshTimerFieldValue = (float)refreshTimerField.GetValue(self);

                    refreshTimerField.SetValue(self, refreshTimerFieldValue - Time.fixedDeltaTime);

                    float refreshTimer = (float)refreshTimerField.GetValue(self);

                    int purchaseCount = (int)typeof(ShrineRestackBehavior).GetField("purchaseCount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(self);

                    if (refreshTimer <= 0f && purchaseCount < self.maxPurchaseCount)
                    {
                        PurchaseInteraction purchaseInteraction = (PurchaseInteraction)typeof(ShrineRestackBehavior).GetField
                            ("purchaseInteraction", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(self);

                        // The new cost is the current cost times the multiplier, rounded up; for
                        // example 25 with 1.3 gives 32.5, so 33.
                        int newCost = (int) Math.Ceiling(purchaseInteraction.cost * self.costMultiplierPerPurchase);

                        MethodInfo setAvailable = typeof(PurchaseInteraction)
                            .GetMethod("SetAvailable");

                        setAvailable.Invoke(purchaseInteraction, new object[] { true });

                        // The cost is written through the Networkcost property setter, and
                        // clearing waitingForRefresh afterward stops the countdown until the next
                        // purchase.
                        typeof(PurchaseInteraction).InvokeMember("Networkcost", BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.Instance, Type.DefaultBinder, purchaseInteraction, new object[] { newCost });

                        typeof(ShrineRestackBehavior).GetField("waitingForRefresh", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(self, false);
                    }
                }
            };
        }

        public void HookShrineRestack(float refreshDuration)
        {
            // orig is never called, so the stock restack is replaced, and on clients the hook only
            // logs a warning and returns.
            On.RoR2.ShrineRestackBehavior.AddShrineStack += (orig, self, interactor) =>
            {
                if (!NetworkServer.active)
                {
                    Debug.LogWarning("[Server] function 'System.Void RoR2.ShrineRestackBehavior::AddShrineStack(RoR2.Interactor)' called on client");
                    return;
                }
                FieldInfo waitingForRefreshField = typeof(ShrineRestackBehavior).GetField("waitingForRefresh", BindingFlags.NonPublic | BindingFlags.Instance);
                // Setting waitingForRefresh starts the cooldown that FixedUpdate counts down
                // before the shrine can be used again.
                waitingForRefreshField.SetValue(self, true);

                CharacterBody component = interactor.GetComponent<CharacterBody>();
                if (component && component.master)
                {
                    Inventory inventory = component.master.inventory;
                    if (inventory)
                    {
                        // Rerolling and the broadcast message happen only when the interactor has
                        // a body, a master and an inventory, while the effect, counter and timer
                        // below run regardless.
                        RestackInventory(inventory);
                        Chat.SubjectFormatChatMessage subjectFormatChatMessage = new Chat.SubjectFormatChatMessage
                        {
                            subjectCharacterBodyGameObject = interactor.gameObject
                        };
                        subjectFormatChatMessage.baseToken = "SHRINE_RESTACK_USE_MESSAGE";
                        Chat.SendBroadcastChat(subjectFormatChatMessage);
                    }
                }
                EffectManager.instance.SpawnEffect(Resources.Load<GameObject>("Prefabs/Effects/ShrineUseEffect"),
                    new EffectData 
                    { 
                        origin = self.transform.position, 
                        rotation = Quaternion.identity, 
                        scale = 1f, 
                        color = new Color(1f, 0.23f, 0.6337214f) 
                    }, true);

                FieldInfo purchaseCount = typeof(ShrineRestackBehavior).GetField("purchaseCount", BindingFlags.NonPublic | BindingFlags.Instance);
                int purchaseCountValue = (int)purchaseCount.GetValue(self);
                // The count is incremented before the timer is reset and before the limit check,
                // so the symbol hides on the purchase that reaches maxPurchaseCount, for example
                // the third of three.
                purchaseCount.SetValue(self, purchaseCountValue + 1);

                typeof(ShrineRestackBehavior).GetField("refreshTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(self, refreshDuration);

                if ((int)purchaseCount.GetValue(self) >= self.maxPurchaseCount)
                {
                    self.symbolTransform.gameObject.SetActive(false);
                }
            };
        }

        /// <summary>
        /// Replaces every tier-1, tier-2, tier-3, lunar and boss item with random items of the same
        /// tier, keeping each tier's total, while items of any other tier are given back unchanged.
        /// </summary>
        public void RestackInventory(Inventory inventory)
        {
            int tier1Count = inventory.GetTotalItemCountOfTier(ItemTier.Tier1);
            int tier2Count = inventory.GetTotalItemCountOfTier(ItemTier.Tier2);
            int tier3Count = inventory.GetTotalItemCountOfTier(ItemTier.Tier3);
            int tier4Count = inventory.GetTotalItemCountOfTier(ItemTier.Lunar);
            int tier5Count = inventory.GetTotalItemCountOfTier(ItemTier.Boss);

            int[] counts = new int[] { tier1Count, tier2Count, tier3Count, tier4Count, tier5Count };
            ItemTier[] tiers = new ItemTier[] { ItemTier.Tier1, ItemTier.Tier2, ItemTier.Tier3, ItemTier.Lunar, ItemTier.Boss };
            // Items outside the five rerolled tiers are captured with their counts before the wipe
            // so they can be restored.
            ItemIndex[] otherItems = inventory.itemAcquisitionOrder.Where(index => !tiers.Contains(ItemCatalog.GetItemDef(index).tier)).ToArray();
            int[] otherCounts = Array.ConvertAll(otherItems, inventory.GetItemCount);

            // Copying from a fresh Inventory empties the stacks, and the acquisition order is
            // cleared separately before anything is given back.
            inventory.CopyItemsFrom(new Inventory());

            inventory.itemAcquisitionOrder.Clear();

            for (int i = 0; i < otherItems.Length; ++i)
            {
                inventory.GiveItem(otherItems[i], otherCounts[i]);
            }
            GiveItems(inventory, tiers, counts);
        }

        /// <summary>
        /// For each tier, draws count[i] items one at a time with replacement from that tier's
        /// pool, so three tier-1 items might become two of one item and one of another.
        /// </summary>
        public void GiveItems(Inventory inventory, ItemTier[] tier, int[] count)
        {            
            for (int i = 0; i < tier.Length; ++i)
            {
                List<ItemIndex> itemList = new List<ItemIndex>();
                switch (tier[i])
                {
                    case ItemTier.Tier1:
                        itemList = tier1Items;
                        break;
                    case ItemTier.Tier2:
                        itemList = tier2Items;
                        break;
                    case ItemTier.Tier3:
                        itemList = tier3Items;
                        break;
                    case ItemTier.Lunar:
                        itemList = lunarItems;
                        break;
                    case ItemTier.Boss:
                        itemList = bossItems;
                        break;
                }
                for(int j = 0; j < count[i]; ++j)
                {
                    inventory.GiveItem(itemList[getrandom.Next(0, itemList.Count)], 1);
                }
            }
        }

        /// <summary>
        /// A single generator is shared by all GiveItems calls.
        /// </summary>
        private static readonly System.Random getrandom = new System.Random();

        /// <summary>
        /// Walks item indices from 0 up to two below the number of ItemIndex names and sorts each
        /// into its tier's list by its ItemDef, skipping items of other tiers.
        /// </summary>
        public void InitalizeItemLists()
        {
            int itemCount = Enum.GetNames(typeof(ItemIndex)).Length;

            for (int i = 0; i < itemCount - 2; ++i)
            {
                ItemIndex index = (ItemIndex)i;
                switch (ItemCatalog.GetItemDef(index).tier)
                {
                    case ItemTier.Tier1:
                        tier1Items.Add(index);
                        break;
                    case ItemTier.Tier2:
                        tier2Items.Add(index);
                        break;
                    case ItemTier.Tier3:
                        tier3Items.Add(index);
                        break;
                    case ItemTier.Lunar:
                        lunarItems.Add(index);
                        break;
                    case ItemTier.Boss:
                        bossItems.Add(index);
                        break;
                }
            }
        }
    }
}
