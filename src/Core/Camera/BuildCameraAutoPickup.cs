/*
 * Picks up item drops lying near a camera position and moves them into the player's inventory. The
 * pickup scan runs at most once every 0.2 seconds. Each collider found is traced to its ItemDrop
 * and then checked in turn for validity, private-area access, free inventory space, carry weight
 * and pickup rights. Failed space and weight checks raise a HUD alert, and both alerts share one
 * 3-second debounce timer.
 */
using QuaraVel.Configuration;
using QuaraVel.Utilities;
using UnityEngine;

namespace QuaraVel.Core.Camera
{
    public static class BuildCameraAutoPickup
    {
        /// <summary>
        /// A call at Time.time 10.0 sets the next scan to 10.2, so every call before then returns
        /// early.
        /// </summary>
        private const float ScanInterval = 0.2f;
        /// <summary>
        /// One timer serves both alert keys, so an inventory-full alert at 5.0 also silences an
        /// encumbered alert until 8.0.
        /// </summary>
        private const float AlertDebounceInterval = 3f;

        /// <summary>
        /// This buffer is reused for every scan, so a single scan sees at most 128 item-layer
        /// colliders.
        /// </summary>
        private static readonly Collider[] NearbyColliders = new Collider[128];
        private static readonly int ItemLayerMask = LayerMask.GetMask("item");
        private static float _nextScanTime;
        private static float _nextAlertTime;

        public static void ScanAndCollect(Player player, Vector3 cameraPosition)
        {
            if (!ModConfig.General.EnableMod.Value ||
                !ModConfig.Build.EnableAutoPickup.Value ||
                !Player.m_enableAutoPickup ||
                player.IsDead() ||
                Time.time < _nextScanTime)
            {
                return;
            }

            // The timer advances before the resting check, so a failed comfort requirement still
            // waits a full interval before it is checked again.
            _nextScanTime = Time.time + ScanInterval;
            if (ModConfig.Build.RequireComfortForAutoPickup.Value && !player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectResting))
            {
                return;
            }

            var pickupRadius = ModConfig.Build.AutoPickupRadius.Value;
            // The return value is the number of entries written into NearbyColliders, and only
            // that many are read below.
            var colliderCount = Physics.OverlapSphereNonAlloc(cameraPosition, pickupRadius, NearbyColliders, ItemLayerMask);
            for (var i = 0; i < colliderCount; i++)
            {
                // The collider may sit on a child object, so the ItemDrop is searched for up the
                // parent chain.
                var itemDrop = NearbyColliders[i].GetComponentInParent<ItemDrop>();
                if (!itemDrop ||
                    !itemDrop.m_nview ||
                    !itemDrop.m_nview.IsValid() ||
                    !itemDrop.m_autoPickup ||
                    itemDrop.InTar())
                {
                    continue;
                }

                if (ModConfig.Build.EnforcePrivateAreaCheck.Value &&
                    !PrivateArea.CheckAccess(itemDrop.transform.position, 0f, false, false))
                {
                    continue;
                }

                // The item data is loaded before the capacity and weight checks below read
                // m_itemData and its stack.
                itemDrop.Load();
                if (!player.m_inventory.CanAddItem(itemDrop.m_itemData, itemDrop.m_itemData.m_stack))
                {
                    ShowDebouncedAlert("$inventory_full");
                    continue;
                }

                var currentWeight = player.m_inventory.GetTotalWeight();
                var itemWeight = itemDrop.m_itemData.GetWeight();
                var maxCarryWeight = player.GetMaxCarryWeight();
                // If the player carries 280, the item weighs 30 and the limit is 300, then 310 >
                // 300 and the item is skipped.
                if (currentWeight + itemWeight > maxCarryWeight)
                {
                    ShowDebouncedAlert("$se_encumbered_start");
                    continue;
                }

                // Without pickup rights, ownership is requested and the item is left for a later
                // scan to retry.
                if (!itemDrop.CanPickup(false))
                {
                    itemDrop.RequestOwn();
                    continue;
                }

                player.Pickup(itemDrop.gameObject, false, false);
            }

            // Only the slots filled this scan are cleared, so the static buffer holds no collider
            // references between scans.
            System.Array.Clear(NearbyColliders, 0, colliderCount);
        }

        private static void ShowDebouncedAlert(string messageKey)
        {
            // Within 3 seconds of the last shown alert, any further alert is dropped rather than
            // queued.
            if (Time.time < _nextAlertTime)
            {
                return;
            }

            _nextAlertTime = Time.time + AlertDebounceInterval;
            HudMessageUtils.ShowTopLeft(messageKey);
        }
    }
}
