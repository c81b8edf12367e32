// Stand-in for R2API: item display rule overrides per skin, kept where the host can read them.
using System.Collections.Generic;
using RoR2;

namespace R2API
{
    public static class SkinIDRS
    {
        /// <summary>The rules registered for each skin and item.</summary>
        public static readonly Dictionary<SkinDef, Dictionary<ItemDef, DisplayRuleGroup>> groupOverrides = new Dictionary<SkinDef, Dictionary<ItemDef, DisplayRuleGroup>>();

        public static void AddGroupOverride(SkinDef skinDef, ItemDef itemDef, DisplayRuleGroup displayRuleGroup)
        {
            if (!groupOverrides.TryGetValue(skinDef, out var items))
            {
                groupOverrides[skinDef] = items = new Dictionary<ItemDef, DisplayRuleGroup>();
            }
            items[itemDef] = displayRuleGroup;
        }
    }
}
