/*
 * Checks the attribute components against the stub mesh. Adding writes each data input's values
 * into one user string, keyed by the input's nickname and with a semicolon after every value. The
 * clear flag turns existing keys into empty strings. New data inputs are named and sized in turn.
 * Extracting splits the strings back into a keys output and a values output, and warns when the
 * mesh holds more keys than there are outputs.
 */
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static MeshEdit.Tests.Host;

namespace MeshEdit.Tests
{
    public class AttributeTests
    {
        /// <summary>
        /// A fresh one-triangle mesh is built for each test, so a user string set in one test never
        /// carries into another.
        /// </summary>
        static Mesh Triangle()
        {
            var mesh = new Mesh();
            mesh.Vertices.AddVertices(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0) });
            mesh.Faces.AddFace(0, 1, 2);
            return mesh;
        }

        [Fact]
        public void AddAttributes_writes_each_data_input_under_its_nickname()
        {
            var c = Run(new GH_Component_AddAttributes(), new[] { Triangle() }, new[] { false }, new object[] { 2, "a", 3 });
            var mesh = Out<Mesh>(c, 1);
            // Three values give three entries, each followed by a semicolon: 2, "a" and 3 become
            // "2;a;3;".
            Assert.Equal("2;a;3;", mesh.GetUserString("Data 0"));
            Assert.Equal(new object[] { "Data 0  3 values added" }, Out(c, 0));
        }

        [Fact]
        public void AddAttributes_clears_existing_keys_and_reports_an_empty_input_cleaned()
        {
            var input = Triangle();
            input.SetUserString("old", "x;");
            // The clear flag is true and no data values are given. The old key and the default
            // input both end up as empty strings, and the message reads "cleaned" instead of a
            // value count.
            var c = Run(new GH_Component_AddAttributes(), new[] { input }, new[] { true }, new object[0]);
            var mesh = Out<Mesh>(c, 1);
            Assert.Equal("", mesh.GetUserString("old"));
            Assert.Equal("", mesh.GetUserString("Data 0"));
            Assert.Equal(new object[] { "Data 0  cleaned" }, Out(c, 0));
        }

        [Fact]
        public void AddAttributes_takes_new_data_inputs_named_in_turn()
        {
            var c = new GH_Component_AddAttributes();
            // Input 3 is the slot just after the three existing inputs. Input 1 is refused, and so
            // is output 2.
            Assert.False(c.CanInsertParameter(GH_ParameterSide.Input, 1));
            Assert.False(c.CanInsertParameter(GH_ParameterSide.Output, 2));

            // inserted as the host's zoomable UI does
            Assert.True(c.CanInsertParameter(GH_ParameterSide.Input, 3));
            c.Params.RegisterInputParam(c.CreateParameter(GH_ParameterSide.Input, 3));
            c.VariableParameterMaintenance();
            Assert.Equal("Data 1", c.Params.Input[3].NickName);

            // wiring a source into the last input adds another; wiring into an earlier one does not
            c.Params.WireSources(GH_ParameterSide.Input, 2, 1);
            Assert.Equal(4, c.Params.Input.Count);
            c.Params.WireSources(GH_ParameterSide.Input, 3, 1);
            Assert.Equal(5, c.Params.Input.Count);
            // Growing the list this way keeps the naming sequence, so the new input is called Data
            // 2, and it takes a list like the other data inputs.
            Assert.Equal("Data 2", c.Params.Input[4].Name);
            Assert.Equal(GH_ParamAccess.list, c.Params.Input[4].Access);

            // Renaming a nickname changes the stored key, so the values 2 and 3 from input 3 are
            // saved under "height" as "2;3;".
            c.Params.Input[3].NickName = "height";
            Run(c, new[] { Triangle() }, new[] { false }, new[] { 1 }, new[] { 2, 3 }, new[] { 4 });
            var mesh = Out<Mesh>(c, 1);
            // The keys come out in input order, which puts the renamed input between Data 0 and
            // Data 2.
            Assert.Equal(new[] { "Data 0", "height", "Data 2" }, mesh.GetUserStrings().AllKeys);
            Assert.Equal("2;3;", mesh.GetUserString("height"));
        }

        [Fact]
        public void ExtractAttributes_gives_keys_and_values_back()
        {
            // The values 7 and 8 are stored by the add component and then read back, with no
            // warning, as the strings "7" and "8".
            var added = Out<Mesh>(Run(new GH_Component_AddAttributes(), new[] { Triangle() }, new[] { false }, new[] { 7, 8 }), 1);
            var c = Run(new GH_Component_ExtractAttributes(), new[] { added });
            Assert.Equal(new object[] { "Data 0" }, Out(c, 0));
            Assert.Equal(new object[] { "7", "8" }, Out(c, 1));
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void ExtractAttributes_warns_when_keys_outnumber_outputs_and_drops_the_last_element()
        {
            var mesh = Triangle();
            // "a;b" has no trailing semicolon, so only "a" reaches output 1: the text after the
            // last semicolon is dropped. The keys output still lists both names.
            mesh.SetUserString("first", "a;b");
            mesh.SetUserString("second", "c;");
            var c = Run(new GH_Component_ExtractAttributes(), new[] { mesh });
            Assert.Equal(new[] { "The mesh still contains more attributes than output parameters." }, c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Equal(new object[] { "first", "second" }, Out(c, 0));
            Assert.Equal(new object[] { "a" }, Out(c, 1));
        }
    }
}
