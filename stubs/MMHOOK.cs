// Stand-in for R2API's generated hooks (MMHOOK, On.RoR2): an event for each hooked method of
// RoR2.ShrineRestackBehavior. The method calls its handlers with its own body as orig.
using Shrine = RoR2.ShrineRestackBehavior;

namespace On.RoR2
{
    public static class ShrineRestackBehavior
    {
        public delegate void orig_Start(Shrine self);
        public delegate void hook_Start(orig_Start orig, Shrine self);
        public delegate void orig_FixedUpdate(Shrine self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, Shrine self);
        public delegate void orig_AddShrineStack(Shrine self, global::RoR2.Interactor interactor);
        public delegate void hook_AddShrineStack(orig_AddShrineStack orig, Shrine self, global::RoR2.Interactor interactor);

        public static event hook_Start Start;
        public static event hook_FixedUpdate FixedUpdate;
        public static event hook_AddShrineStack AddShrineStack;

        internal static void CallStart(orig_Start orig, Shrine self)
        {
            // Several handlers all get the same orig here; in MMHOOK each hook's orig calls the
            // next hook, ending at the method body.
            if (Start == null) orig(self); else Start(orig, self);
        }

        internal static void CallFixedUpdate(orig_FixedUpdate orig, Shrine self)
        {
            if (FixedUpdate == null) orig(self); else FixedUpdate(orig, self);
        }

        internal static void CallAddShrineStack(orig_AddShrineStack orig, Shrine self, global::RoR2.Interactor interactor)
        {
            if (AddShrineStack == null) orig(self, interactor); else AddShrineStack(orig, self, interactor);
        }
    }
}
