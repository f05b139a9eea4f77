/*
 * Round-trips projects through ProjectStore inside a fresh temporary folder per test. Sample
 * builds a document that uses most manifest features: a half-opaque group, an image layer with
 * blend mode, mask, text, guide, and unknown extra keys. The tests save it, load it back and
 * compare. They also check that saving over a project keeps one backup, that a name without the
 * .comp suffix is refused, and that Validate rejects each of a list of single faults.
 */
using System.IO;
using System.Text.Json;
using Compositor.Windows;
using Xunit;

public sealed class ProjectStoreTests : IDisposable
{
    /// <summary>
    /// The GUID makes the folder unique. xUnit builds a new instance for each test, so no two tests
    /// share files, and Dispose deletes the folder with everything in it.
    /// </summary>
    readonly string _folder = Path.Combine(Path.GetTempPath(), "compositor-tests-" + Guid.NewGuid().ToString("N"));
    public ProjectStoreTests() => Directory.CreateDirectory(_folder);
    public void Dispose() => Directory.Delete(_folder, true);

    static ProjectDocument Sample()
    {
        var document = ProjectDocument.New(40, 30);
        var group = new ProjectLayerRecord { Id = Guid.NewGuid(), Name = "组", IsGroup = true, Opacity = .5, Transform = new() { Size = new(40, 30) } };
        // New(40, 30) starts with one layer. Once the group is inserted at index 0, that layer
        // sits at index 1, which is why the tests address Layers[1].
        var image = document.Manifest.Layers[0];
        image.ParentId = group.Id; image.ImageFile = ProjectStore.ImageName(image.Id); image.BlendMode = "Screen";
        image.MaskFile = ProjectStore.MaskName(image.Id); image.MaskEnabled = true; image.MaskPlacement = new() { Origin = new(2, 3), Size = new(10, 10), Rotation = 15 };
        image.Text = new TextRecord { Content = "FORM", FontSize = 20, Leading = 24, BoxSize = new(40, 30) };
        // "futureKey" is a key the store does not know; the round-trip test checks that it
        // survives.
        image.Extra = new() { ["effects"] = JsonSerializer.SerializeToElement(new { fill = new { opacity = .4 } }), ["futureKey"] = JsonSerializer.SerializeToElement(new[] { 1, 2 }) };
        document.Manifest.Layers.Insert(0, group);
        document.Manifest.Guides = [new GuideRecord { Axis = "vertical", Position = 12.5 }];
        // A 2×1 colour asset takes 8 BGRA bytes, while the 2×1 mask, flagged true, takes one byte
        // per pixel.
        document.Assets[image.Id] = PixelEngine.Asset(2, 1, [1, 2, 3, 255, 4, 5, 6, 128]);
        document.Masks[image.Id] = PixelEngine.Asset(2, 1, [0, 200], true);
        return document;
    }

    [Fact]
    public void SavedProjectLoadsBackWhole()
    {
        var document = Sample();
        string path = Path.Combine(_folder, "poster.comp");
        ProjectStore.Save(document, path);
        Assert.False(document.IsDirty);
        var loaded = ProjectStore.Load(path);
        // Serialising both manifests with the store's own options compares every field at once,
        // nested records included.
        Assert.Equal(JsonSerializer.Serialize(document.Manifest, ProjectStore.JsonOptions), JsonSerializer.Serialize(loaded.Manifest, ProjectStore.JsonOptions));
        var id = document.Manifest.Layers[1].Id;
        Assert.Equal(document.Assets[id].Pixels, loaded.Assets[id].Pixels);
        Assert.Equal(document.Masks[id].Pixels, loaded.Masks[id].Pixels);
        Assert.Equal("Screen", loaded.Manifest.Layers[1].LocalBlendMode);
        Assert.True(loaded.Manifest.Layers[1].Extra!.ContainsKey("futureKey"));
    }

    [Fact]
    public void SavingOverAProjectKeepsTheOldOneAsBackup()
    {
        var document = Sample();
        string path = Path.Combine(_folder, "poster.comp");
        ProjectStore.Save(document, path);
        document.Manifest.Layers[1].Name = "renamed";
        ProjectStore.Save(document, path);
        Assert.Equal("renamed", ProjectStore.Load(path).Manifest.Layers[1].Name);
        // The second save must move the first one to exactly one "poster.comp.backup-*" folder,
        // which still loads with the old name. It must also leave no staging folder behind.
        var backup = Assert.Single(Directory.GetDirectories(_folder, "poster.comp.backup-*"));
        Assert.NotEqual("renamed", ProjectStore.Load(backup).Manifest.Layers[1].Name);
        Assert.Empty(Directory.GetDirectories(_folder, "*.staging-*"));
    }

    [Fact]
    public void SaveRefusesAFolderWithoutTheCompSuffix()
    {
        // The refusal must come before anything is written: not even a staging folder may remain.
        Assert.Throws<InvalidDataException>(() => ProjectStore.Save(Sample(), Path.Combine(_folder, "poster")));
        Assert.Empty(Directory.GetDirectories(_folder));
    }

    [Fact]
    public void ValidateRefusesBrokenManifests()
    {
        // Each breaker makes one change. Both a higher and a lower version are refused. Layer 0 is
        // the group, so the group may not take Multiply, and its parent may not be the image
        // layer. Giving layer 1 the group's Id makes a duplicate. An unknown ActiveLayerId is also
        // refused.
        var breakers = new Action<ProjectManifest>[]
        {
            m => m.Format = "other",
            m => m.Version = 25,
            m => m.ColorSpace = "P3",
            m => m.Width = 0,
            m => m.Layers[1].BlendMode = "Glow",
            m => m.Layers[1].Id = m.Layers[0].Id,
            m => m.Layers[0].ParentId = m.Layers[1].Id,
            m => m.Layers[0].BlendMode = "Multiply",
            m => m.Layers[1].ImageFile = "other.png",
            m => m.Layers[1].MaskSourceId = m.Layers[0].Id,
            m => m.Layers[1].Transform.Sampling = "Bicubic",
            m => m.Layers[1].Opacity = 1.5,
            m => m.Guides![0].Axis = "diagonal",
            m => m.ActiveLayerId = Guid.NewGuid(),
            m => { m.Version = 23; },
        };
        foreach (var breaker in breakers)
        {
            var manifest = Sample().Manifest;
            // A fresh Sample must pass first, so the later throw proves that the breaker's one
            // change caused it.
            ProjectStore.Validate(manifest);
            breaker(manifest);
            Assert.Throws<InvalidDataException>(() => ProjectStore.Validate(manifest));
        }
    }
}
