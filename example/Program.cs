// The host's part: what BepInEx and the game do with the plugin, printing what the mod did.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Generics.Dynamics;
using KayokoBandit;
using MwSkinAdditions;
using R2API;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

// BepInEx's config folder, holding a saved voice volume other than the default of 1.
Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "KayokoBanditExample", "config");
// This file is written before the plugin loads because BaseUnityPlugin's constructor reads it by
// the plugin's GUID and rewrites it at once. The saved 1.5 is only picked up if Bind asks for this
// same section and key.
Directory.CreateDirectory(Paths.ConfigPath);
File.WriteAllLines(Path.Combine(Paths.ConfigPath, "com.Jallanor.KayokoBandit.cfg"), new[] { "[Sound]", "Kayoko Voice Volume = 1.5" });
// The GUID is listed before loading, so a lookup in Chainloader.PluginInfos finds it while the
// plugin sets itself up.
Chainloader.PluginInfos["com.rune580.riskofoptions"] = new BepInEx.Bootstrap.PluginInfo();
// The face the example watches, and what it last showed of it.
SkinnedMeshRenderer face = null;
// shownShapes holds the nonzero shape names from the last frame, and shownFace holds the last
// printed text. ShowFace compares against both to decide whether to print.
string shownShapes = "", shownFace = "";
// Seeded, so the voice lines' rolls repeat from run to run.
UnityEngine.Random.InitState(2);

Console.WriteLine("== BepInEx loads the plugin");
// Adding the component runs the plugin's constructor and Awake. LoadPlugin then registers the GUID
// and runs one frame, so Start has run before anything below.
Chainloader.LoadPlugin<KayokoBanditPlugin>();
// Single throws unless exactly one asset bundle is loaded at this point.
var bundle = AssetBundle.GetAllLoadedAssetBundles().Single();
foreach (var material in new[] { "matKayokoBandit", "matKayokoPistol", "matHarukaShotgun" })
{
    Console.WriteLine($"material {material}: shader {bundle.LoadAsset<Material>("Assets/SkinAssets/KayokoBandit/" + material + ".mat").shader}");
}

Console.WriteLine("== The game loads the language twice");
var language = new Language();
// The same Language loads twice, and the token is printed after each load, so any difference
// between loads shows.
for (var i = 0; i < 2; i++)
{
    language.LoadStrings();
    Console.WriteLine("JALLANOR_SKIN_DEFKAYOKOBANDIT_NAME reads " + language.GetString("JALLANOR_SKIN_DEFKAYOKOBANDIT_NAME"));
}

Console.WriteLine("== Loading finished");
RoR2Application.onLoadFinished();
// Single throws unless exactly one step slider has been registered.
var slider = ModSettingsManager.options.OfType<StepSliderOption>().Single();
Console.WriteLine($"settings screen: slider {slider.config.min} to {slider.config.max} step {slider.config.increment} on \"{KayokoBandit.Options.kayokoVoiceVolume.Value}\" (default {slider.configEntry.DefaultValue}); description \"{ModSettingsManager.modDescription}\"; icon {ModSettingsManager.modIcon}");
Console.WriteLine("== The player moves the voice volume slider to 0.4");
// ConfigEntry's Value setter saves the file and raises SettingChanged, so the file read next
// already holds 0.4.
slider.configEntry.Value = 0.4f;
Console.WriteLine("saved config: " + string.Join(" | ", File.ReadAllLines(Path.Combine(Paths.ConfigPath, "com.Jallanor.KayokoBandit.cfg"))));

Console.WriteLine("== The body catalog becomes available");
var bandit = BanditContent.Build();
BanditContent.HandToCatalog(bandit);
var bodySkin = default(SkinDef);
foreach (var (where, bodyOrDisplay) in new[] { ("body", bandit.bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject), ("display", bandit.displayPrefab.transform.GetChild(0).gameObject) })
{
    var skins = bodyOrDisplay.GetComponent<ModelSkinController>().skins;
    // The last skin of each list is printed. bodySkin keeps the body's skin, since ??= only
    // assigns on the first pass.
    var skin = skins.Last();
    bodySkin ??= skin;
    Console.WriteLine($"{where} {bodyOrDisplay.name} skins: {string.Join(", ", skins.Select(s => s.name))}");
    Console.WriteLine($"  {skin.name}: token {skin.nameToken}, root {skin.rootObject.transform.parent.name}/{skin.rootObject.name}, icon {skin.icon}, base skin {skin.baseSkins[0].name}");
    foreach (var info in skin.skinDefParams.rendererInfos)
    {
        Console.WriteLine($"  renderer {info.renderer}: material {info.defaultMaterial?.name ?? "none"}, shadows {info.defaultShadowCastingMode}");
    }
    foreach (var replacement in skin.skinDefParams.meshReplacements)
    {
        Console.WriteLine($"  mesh of {replacement.renderer}: {replacement.mesh}");
    }
    foreach (var activation in skin.skinDefParams.gameObjectActivations)
    {
        Console.WriteLine($"  spawns on {activation.gameObject}: {activation.prefab} with {activation.prefab.GetComponent<InsertBones>().newBones.Count} bones");
    }
}
Console.WriteLine("item displays of the in-game skin:");
// The overrides are looked up by the body's skin only, and the indexer throws if that skin has no
// entry.
foreach (var (item, group) in SkinIDRS.groupOverrides[bodySkin])
{
    // LimbMask rules have no follower prefab, so their mask is printed instead.
    Console.WriteLine($"  {item}: " + string.Join("; ", group.rules.Select(r => r.ruleType == ItemDisplayRuleType.LimbMask ? $"LimbMask {r.limbMask}" : $"{r.ruleType} {r.followerPrefab} on {r.childName}")));
}

Console.WriteLine("== Character select: the display model applies the skin");
var displayModel = Object.Instantiate(bandit.displayPrefab).transform.GetChild(0);
// The bone is looked up before the skin applies, while it still sits at this path. A bone
// transformation with a new parent moves the bone, after which this Find would miss it.
var displayMainWeapon = displayModel.Find("BanditArmature/ROOT/base/MainWeapon");
displayModel.GetComponent<ModelSkinController>().ApplySkin(1);
PrintWorn(displayModel);
// The skin is applied again at the same moment and once more five seconds later, so repeated picks
// close together and far apart can be compared.
Console.WriteLine($"the player picks the skin again at {Time.time:0.##} s");
displayModel.GetComponent<ModelSkinController>().ApplySkin(1);
Wait(5);
Console.WriteLine($"and again at {Time.time:0.##} s");
displayModel.GetComponent<ModelSkinController>().ApplySkin(1);
// Bone transformations apply in BoneTransformationController.LateUpdate, so frames must run before
// the bone shows them.
Wait(0.1f);
PrintBone(displayMainWeapon);

Console.WriteLine("== A run: a Stage, a Bandit wearing the skin and one wearing the default");
new GameObject("Stage").AddComponent<Stage>();
var body = Object.Instantiate(bandit.bodyPrefab);
var model = body.GetComponent<ModelLocator>().modelTransform;
var bones = new[] { "ROOT", "ROOT/base/stomach/chest/clavicle.l/upper_arm.l", "ROOT/base/stomach/chest/clavicle.r/upper_arm.r", "ROOT/base/MainWeapon", "SideWeapon" }
    .Select(path => model.Find("BanditArmature/" + path)).ToArray();
model.GetComponent<ModelSkinController>().ApplySkin(1);
var otherModel = Object.Instantiate(bandit.bodyPrefab).GetComponent<ModelLocator>().modelTransform;
// This second body wears skin 0 and serves as the comparison for the skinned one.
otherModel.GetComponent<ModelSkinController>().ApplySkin(0);
PrintWorn(model);
Console.WriteLine($"inverse kinematics enabled: skinned body {model.GetComponent<InverseKinematics>().enabled}, default body {otherModel.GetComponent<InverseKinematics>().enabled}");
Wait(0.1f);
Array.ForEach(bones, PrintBone);

// ShowFace does nothing until face is set. Single throws unless exactly one renderer, active or
// not, has this name.
face = model.GetComponentsInChildren<SkinnedMeshRenderer>(true).Single(r => r.name == "Bandit2BodyMesh");
Console.WriteLine("== Out of combat, the Bandit2BodyMesh face blinks");
// Six seconds covers the longest gap of 2 to 6 seconds that ExpressionController draws between
// blinks, so a blink falls in this wait unless an animation that blocks blinking is playing.
Wait(6);
Console.WriteLine("== In combat");
body.GetComponent<CharacterBody>().outOfCombat = false;
Wait(1);

Console.WriteLine("== The run's events on the skinned body, time moving on between them");
// The repeats after short and long waits show how a voice group's cooldown lets lines through or
// holds them back. After each line, that cooldown lasts its approxDuration plus a random value
// between minCooldown and maxCooldown.
Raise("TakeDamage", 1, new DamageReport());
Raise("Heal", 0.5f, 20f);
Raise("Heal", 0.5f, 40f);
Raise("LevelUp", 1.5f);
// ItemIndex.None is passed but not printed, since Raise prints only float arguments.
Raise("GetItem", 10, ItemIndex.None);
Raise("UseSecondary", 0.5f);
Raise("UseSecondary", 10);
Raise("UseSpecial", 0.5f);
Raise("TeleporterStart", 0.5f);
Raise("DefeatBossGroup", 0.5f);
Raise("ShrineFailure", 20);
Raise("DefeatBossGroup", 0.5f);
Raise("Idle", 0.5f);

Console.WriteLine("== Out of combat at 26% of full health, then at 25%");
body.GetComponent<CharacterBody>().outOfCombat = true;
var health = body.GetComponent<HealthComponent>();
// Health is set directly, with no damage event, so only conditions tested every frame react to it,
// such as the conditional idles in ExpressionController.Update.
health.health = health.fullHealth * 0.26f;
Wait(1);
health.health = health.fullHealth * 0.25f;
Wait(8);

Console.WriteLine("== The animator's side weapon layer weight goes to 1, then 0.5, then 0");
var animator = model.GetComponent<Animator>();
foreach (var weight in new[] { 1, 0.5f, 0 })
{
    // BoneTransformation.Apply hands the model's Animator to OnUpdate handlers, so they can read
    // this weight. The wait lets LateUpdate apply the result before the bone prints.
    animator.SetLayerWeight(animator.GetLayerIndex("Body, SideWeapon"), weight);
    Wait(0.1f);
    Console.Write($"weight {weight}: ");
    PrintBone(bones[4]);
}

Raise("Death", 3);
Console.WriteLine("raise TakeDamage on the body with the default skin");
// EventSub.Raise reaches only EventSubs whose skinDefs[0] is the skin this model wears, which is
// skin 0 applied above.
EventSub.Raise("TakeDamage", otherModel.parent.gameObject, new DamageReport());

// Prints the event with its float arguments and the time, raises it on the skinned body, then runs
// thenWait seconds of frames so reactions print before the next event.
void Raise(string eventName, float thenWait, params object[] args)
{
    Console.WriteLine($"raise {eventName}{string.Concat(args.Where(a => a is float).Select(a => " " + a))} at {Time.time:0.##} s");
    EventSub.Raise(eventName, body, args);
    Wait(thenWait);
}

// Runs frames for that long, printing the face when its set of shapes changes and where it settles.
void Wait(float seconds)
{
    // Frames of 0.05 s run until Time.time reaches end, so Wait(1) runs about 20 frames and any
    // positive wait runs at least one.
    for (var end = Time.time + seconds; Time.time < end;)
    {
        EngineStandIn.RunFrame(0.05f);
        ShowFace(false);
    }
    ShowFace(true);
}

void ShowFace(bool settled)
{
    if (!face)
    {
        return;
    }
    var shapes = Enumerable.Range(0, face.sharedMesh.blendShapeCount).Where(i => face.GetBlendShapeWeight(i) > 0).ToArray();
    var names = string.Join(",", shapes.Select(face.sharedMesh.GetBlendShapeName));
    var text = string.Join(", ", shapes.Select(i => $"{face.sharedMesh.GetBlendShapeName(i)} {face.GetBlendShapeWeight(i):0}"));
    // During frames, a line prints only when the set of nonzero shapes changes, so fades don't
    // print at every step. Once settled, a line prints if the weights differ from the last printed
    // text. For example, a blink printed at 30 as it starts prints again only when it ends or the
    // wait settles.
    if (settled ? text != shownFace : names != shownShapes)
    {
        Console.WriteLine($"  {Time.time:0.00} s face: {(text == "" ? "neutral" : text)}");
        shownFace = text;
    }
    // This is updated on every call, even when nothing prints, so the next frame compares against
    // this frame.
    shownShapes = names;
}

// These top-level statements after the local functions still run, last of all, after the Death
// event.
Console.WriteLine("== Character select: the display switches back to the default skin");
displayModel.GetComponent<ModelSkinController>().ApplySkin(0);
PrintWorn(displayModel);

static void PrintWorn(Transform model)
{
    foreach (var renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
    {
        Console.WriteLine($"  {renderer}: mesh {renderer.sharedMesh}, material {renderer.sharedMaterial?.name ?? "none"}, {renderer.bones.Length} bones{Spliced(renderer.bones, "toe.r")}{Spliced(renderer.bones, "hat")}");
    }
    foreach (var spawned in model.GetComponentsInChildren<InsertBones>(true).Select(i => i.transform))
    {
        // Each collider is printed with its root, which shows which hierarchy it belongs to.
        var colliders = spawned.GetComponents<DynamicBone>().SelectMany(d => d.m_Colliders).Select(c => $"{c} in {c.transform.root}");
        Console.WriteLine($"  spawned {spawned} under {spawned.parent} at {spawned.localPosition}, rotation {spawned.localEulerAngles}, scale {spawned.localScale}; dynamic colliders: {string.Join(", ", colliders.DefaultIfEmpty("none"))}");
    }
}

static string Spliced(Transform[] bones, string after)
{
    // A missing bone gives i = -1, and Skip(0) would then start at the first bone, so that case
    // returns empty. Otherwise, the run of bones right after it that lie under an InsertBones
    // object is counted. For bones toe.r, a, b, foot.l with a and b inserted, this gives ", 2
    // after toe.r (a to b, ...)".
    var i = Array.FindIndex(bones, b => b.name == after);
    var inserted = bones.Skip(i + 1).TakeWhile(b => b.GetComponentInParent<InsertBones>()).ToArray();
    return i < 0 || inserted.Length == 0 ? "" : $", {inserted.Length} after {after} ({inserted[0]} to {inserted[^1]}, in {inserted[0].root})";
}

static void PrintBone(Transform bone) => Console.WriteLine($"  {bone}: scale {bone.localScale}, position {bone.localPosition}, parent {bone.parent}");
