/*
 * Drives the TokenPirata plugin through the Host helpers and the stub engine, and checks the
 * results by the plugin's log lines, the stub's [Screen] and [Speaker] prints, and the objects
 * left in the scene. The tests cover reading the cfg file, registering a token prefab copied from
 * a template valuable, choosing the level volume a token spawns in, its float and shine effects,
 * and the notice on the first grab. Config entries, Plugin.TokenRef, SemiFunc.Multiplayer,
 * NetworkPrefabs.Registered and Resources.Assets are static and shared between tests, and the
 * golden-coin test restores what it removes in its finally block.
 */
using REPOLib.Modules;
using UnityEngine;
using Xunit;
using Type = ValuableVolume.Type;

namespace TokenPirata.Tests;

public class LoadTests
{
    [Fact]
    public void AwakeReadsTheCfgFileAndClampsToRanges()
    {
        Assert.Contains("[Info:TokenPirata] TokenPirata 1.1.0 cargado.", Host.LoadLog);
        // A minimum above the maximum is kept as read: the entries hold 60000 and 50000 in that
        // order, and the scale reads 2.
        Assert.Equal((60000f, 50000f, 2f), (Plugin.ValueMin.Value, Plugin.ValueMax.Value, Plugin.Scale.Value));
        Assert.Equal(1f, Plugin.HudSize.Value); // 7 in the file, range 0.2–1
    }
}

public class RegisterTests
{
    [Fact]
    public void RunManagerAwakeRegistersATokenBuiltFromTheGoldenCoin()
    {
        Assert.Contains("plantilla: \"Valuable Desert Golden Coin\"", Host.Register());
        var prefab = NetworkPrefabs.Registered[Host.TokenId];
        var template = Resources.Load<GameObject>(GameAssets.GoldenCoin);
        // Inactive, so the stub's FindObjectsByType and RunFrame skip the prefab.
        Assert.False(prefab.activeInHierarchy);

        var value = prefab.GetComponent<ValuableObject>().valuePreset;
        // The token gets its own preset object rather than sharing the template's.
        Assert.NotSame(template.GetComponent<ValuableObject>().valuePreset, value);
        // The two config values come back ordered: with ValueMin 60000 and ValueMax 50000,
        // valueMin is 50000 and valueMax 60000.
        Assert.Equal((50000f, 60000f), (value.valueMin, value.valueMax));

        // The template's mesh: 10 cm across, thin along z, 1 cm above the root.
        Assert.False(prefab.transform.Find("Mesh").GetComponent<MeshRenderer>().enabled);
        var coin = prefab.transform.Find("Token Pirata Visual");
        Assert.Equal("(0.10, 0.10, 0.10)", coin.localScale.ToString());
        Assert.Equal("(0.00, 0.01, 0.00)", coin.localPosition.ToString());
        // Rotating up by the coin's rotation gives z, so the coin's up axis lies along the
        // template mesh's thin z axis.
        Assert.Equal("(0.00, 0.00, 1.00)", (coin.localRotation * Vector3.up).ToString());
        Assert.Equal("(2.00, 2.00, 2.00)", prefab.transform.localScale.ToString()); // Tamano 2

        // The id is taken now, so a second registration is refused.
        Plugin.TokenRef = null;
        Assert.Contains("[Error:TokenPirata] REPOLib no pudo registrar el token pirata.", Host.Wake());
    }

    [Fact]
    public void WithoutTheGoldenCoinTheFirstFreeTinyPathByOrdinalOrderIsTheTemplate()
    {
        var coin = Resources.Assets[GameAssets.GoldenCoin];
        Resources.Assets.Remove(GameAssets.GoldenCoin);
        try
        {
            Assert.Contains("[Error:TokenPirata] No se encontro ningun objeto de valor", Host.Register());
            Assert.Null(Plugin.TokenRef);

            // A is bundled and B registered; ordinal order puts C before b.
            PrefabRef Tiny(string name, object bundle = null)
            {
                GameAssets.AddValuable("Valuables/01 Tiny/" + name);
                return new PrefabRef { ResourcePath = "Valuables/01 Tiny/" + name, Bundle = bundle };
            }
            NetworkPrefabs.Registered["Valuables/01 Tiny/B"] = null;
            // Ordinal order compares character codes, so uppercase comes first: A, B, C, then b. A
            // carries a bundle and B is already registered, so C is picked even though b was
            // passed first.
            var log = Host.Register(Tiny("b"), Tiny("B"), Tiny("C"), Tiny("A", new object()));
            Assert.Contains("Buscando otra plantilla.", log);
            Assert.Contains("plantilla: \"C\"", log);
        }
        finally
        {
            Resources.Assets[GameAssets.GoldenCoin] = coin;
            Plugin.TokenRef = null;
        }
    }
}

public class SpawnTests
{
    [Fact]
    public void TokenStandsFiveCentimetresAboveAFreeTinySmallOrMediumVolume()
    {
        var volumes = Host.Level(Type.Tiny, Type.Big, Type.Small, Type.Wide);
        Host.Occupy(volumes[0]);
        // Tiny is occupied and Big and Wide don't fit, so the third volume, Small, takes the
        // token, at x 4 and 5 cm up.
        Assert.Equal("(4.00, 0.05, 0.00)", Host.Spawn(out var log).transform.position.ToString());
        Assert.Contains("[Info:TokenPirata] Token pirata aparecio en (4.00, 0.05, 0.00).", log);

        // Every fitting volume occupied: the first one still takes it.
        Host.Occupy(Host.Level(Type.Big, Type.Tiny)[1]);
        // Big doesn't fit and the only Tiny is occupied, yet the token still goes to that Tiny, at
        // x 2.
        Assert.Equal("(2.00, 0.05, 0.00)", Host.Spawn(out _).transform.position.ToString());
    }

    [Fact]
    public void NoTokenAtChanceZeroForAClientOutsideALevelOrWithoutAFittingVolume()
    {
        Host.Level(Type.Tiny);
        Plugin.SpawnChance.Value = 0f;
        Assert.Null(Host.Spawn(out _));

        Host.Level(Type.Tiny);
        SemiFunc.Multiplayer = true;
        Assert.Null(Host.Spawn(out _));

        Host.Level(Type.Tiny);
        RunManager.instance.levelCurrent = null; // the lobby or the shop
        Assert.Null(Host.Spawn(out _));

        Host.Level(Type.Big, Type.Wide, Type.Tall, Type.VeryTall);
        Assert.Null(Host.Spawn(out var log));
        Assert.Contains("[Warning:TokenPirata] Este nivel no tiene sitios para objetos de valor.", log);
    }
}

public class EffectsTests
{
    [Fact]
    public void AStillTokenFloatsAndShinesUntilGrabbedOrMoving()
    {
        Host.Level(Type.Tiny);
        var token = Host.Spawn(out _);
        var coin = token.transform.Find("Token Pirata Visual");
        var rest = coin.localPosition.ToString();
        Host.Frames(30);
        Assert.Equal((true, true), Host.Effects(token));
        Assert.NotEqual(rest, coin.localPosition.ToString());

        token.GetComponent<PhysGrabObject>().grabbed = true;
        Host.Frames(1);
        Assert.Equal((false, false), Host.Effects(token));
        // Grabbing stops both effects and puts the coin back at its rest position.
        Assert.Equal(rest, coin.localPosition.ToString());

        token.GetComponent<PhysGrabObject>().grabbed = false;
        token.GetComponent<Rigidbody>().velocity = new Vector3(1f, 0f, 0f);
        Host.Frames(1);
        Assert.Equal((false, false), Host.Effects(token));
    }

    [Fact]
    public void EfectosOffStopsThemOnAStillToken()
    {
        Host.Level(Type.Tiny);
        var token = Host.Spawn(out _);
        Host.Frames(30);
        Plugin.Effects.Value = false;
        Host.Frames(1);
        Assert.Equal((false, false), Host.Effects(token));
        // With effects off the coin is back at its rest offset, 1 cm up.
        Assert.Equal("(0.00, 0.01, 0.00)", token.transform.Find("Token Pirata Visual").localPosition.ToString());
    }
}

public class GrabNoticeTests
{
    [Fact]
    public void TheFirstGrabShowsTheNoticeForAFewSecondsWithItsSound()
    {
        Host.Level(Type.Tiny);
        var grab = Host.Spawn(out _).GetComponent<PhysGrabObject>();
        grab.grabbed = true;
        var shown = Host.Capture(() => Host.Frames(1));
        Assert.Contains("[Screen] \"YOU FOUND PIRATE SHOP ACCESS\" at (0, 108), 1920 x 240 px", shown); // TamanoAviso 1
        Assert.Contains("[Speaker] \"Token Pirata Aviso\" (0.50 s) at volume 0.70", shown);
        // A single frame of 5 s is long enough that the notice is no longer drawn.
        Assert.DoesNotContain("[Screen]", Host.Capture(() => Time.RunFrame(5f)));

        grab.grabbed = false;
        Host.Frames(1);
        grab.grabbed = true;
        // The capture is empty: a second grab shows and plays nothing.
        Assert.Equal("", Host.Capture(() => Host.Frames(1)));
    }

    [Theory]
    [InlineData(false, 0.7f, false, false)]
    [InlineData(true, 0f, true, false)]
    public void AvisoAlAgarrarOffShowsNothingAndVolumeZeroPlaysNothing(bool announce, float volume, bool drawn, bool played)
    {
        Host.Level(Type.Tiny);
        var token = Host.Spawn(out _);
        (Plugin.AnnounceGrab.Value, Plugin.HudVolume.Value) = (announce, volume);
        token.GetComponent<PhysGrabObject>().grabbed = true;
        var shown = Host.Capture(() => Host.Frames(1));
        Assert.Equal((drawn, played), (shown.Contains("[Screen]"), shown.Contains("[Speaker]")));
    }
}
