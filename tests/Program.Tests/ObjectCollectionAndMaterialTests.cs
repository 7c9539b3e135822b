/*
 * Tests two conversions. GameObjectCollection.Upgrade turns the older target-type, object and tag
 * arguments into a filled collection. SerializedMaterial turns a material into an object that
 * JsonFx writes to text, and that text is read back onto a fresh material. Both tests run on the
 * engine set up by EngineTest and compare the results directly against the source objects.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvirel;
using Jalvirel.Serialization;
using JsonFx.Json;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>GameObjectCollection's upgrade of legacy target fields, and SerializedMaterial's JSON round trip.</summary>
    public class ObjectCollectionAndMaterialTests : EngineTest
    {
        [Fact]
        public void UpgradeMovesLegacyTargetFieldsIntoTheCollectionAndLeavesDirectSetupAlone()
        {
            var tagged = new GameObject("tagged") { tag = "Player" };
            var other = new GameObject("other");

            // With ByTag the tag argument is matched against scene objects, so the one object
            // tagged Player is collected and the untagged one is not.
            var byTag = new GameObjectCollection();
            byTag.Upgrade(JalvirelAction.TargetType.ByTag, null, "Player", 0);
            Assert.Equal(new[] { tagged }, byTag.ToArray());

            // With SingleObject the passed object becomes the only entry, and the tag argument
            // plays no part.
            var single = new GameObjectCollection();
            single.Upgrade(JalvirelAction.TargetType.SingleObject, other, "Untagged", 0);
            Assert.Equal(new[] { other }, single.ToArray());

            // A collection already set to List keeps both of its entries, even when Upgrade is
            // handed SingleObject with a null object.
            var direct = new GameObjectCollection { Objects = new List<GameObject> { tagged, other }, targetType = ObjectCollection.TargetType.List };
            direct.Upgrade(JalvirelAction.TargetType.SingleObject, null, "Untagged", 0);
            Assert.Equal(new[] { tagged, other }, direct.ToArray());
        }

        [Fact]
        public void SerializedMaterialSurvivesAJsonRoundTrip()
        {
            var db = ScriptableObject.CreateInstance<MaterialsDatabase>();
            db.name = "Materials Database";
            // The property list gives each Standard property a name and a kind, and the test later
            // checks a value of every listed kind after the trip.
            db.MaterialPropertiesPerShader["Standard"] = new[]
            {
                new MaterialProperty { Name = "_Color", Type = MaterialPropertyType.Color },
                new MaterialProperty { Name = "_Glossiness", Type = MaterialPropertyType.Float },
                new MaterialProperty { Name = "_MainTex", Type = MaterialPropertyType.Texture },
            };
            var texture = new Texture2D(2, 2) { name = "wood" };
            var source = new Material(Shader.Find("Standard")) { name = "Oak" };
            source.SetColor("_Color", new Color(1f, 0.5f, 0f, 1f));
            source.SetFloat("_Glossiness", 0.25f);
            source.SetTexture("_MainTex", texture);
            source.SetTextureScale("_MainTex", new Vector2(2f, 3f));
            source.EnableKeyword("_EMISSION");

            // The material goes through real JSON text, not just the in-memory object, so both the
            // writing and the reading paths run.
            string json = JsonWriter.Serialize(SerializedMaterial.SerializeMaterial(source));
            var target = new Material(Shader.Find("Standard"));
            SerializedMaterial.ApplySerializedMaterial(JsonReader.Deserialize<SerializedMaterial>(json), target);

            Assert.Equal(1f, target.GetColor("_Color").r, 2);
            Assert.Equal(0.5f, target.GetColor("_Color").g, 2);
            Assert.Equal(0.25f, target.GetFloat("_Glossiness"), 3);
            // Assert.Same requires the texture to come back as the very instance that was set, not
            // an equal copy named wood.
            Assert.Same(texture, target.GetTexture("_MainTex"));
            Assert.Equal(new Vector2(2f, 3f), target.GetTextureScale("_MainTex"));
            Assert.True(target.IsKeywordEnabled("_EMISSION"));
        }
    }
}
