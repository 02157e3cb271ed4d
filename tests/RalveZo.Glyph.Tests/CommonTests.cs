using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using RalveZo.Common.DependencyInjection;
using RalveZo.Common.DependencyInjection.CustomInjectables;
using RalveZo.Common.IO;
using RalveZo.Common.Math;
using RalveZo.Common.Utils;
using Xunit;
using DrawingPoint = System.Drawing.Point;

namespace RalveZo.Glyph.Tests
{
    public class CommonTests
    {
        [Fact]
        public void WorkbookWrittenWithNpoiReadsBackAsTabularData()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Sheets");
            var header = sheet.CreateRow(0);
            header.CreateCell(0).SetCellValue("Number");
            header.CreateCell(1).SetCellValue("Name");
            var row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue(101);
            row.CreateCell(1).SetCellValue("Plan");
            row.CreateCell(2).SetCellValue(true);
            book.CreateSheet("Empty");
            using (var file = File.Create(path)) book.Write(file);

            try
            {
                var worksheets = IO.GetWorksheetsFromWorkbook(IO.GetWorkbookFromFile(path));
                Assert.Equal(new[] { "Sheets", "Empty" }, worksheets.Select(w => w.SheetName));

                var data = TabularSheetData.CreateTabularSheetData(worksheets[0], 2, 1);
                Assert.Equal("Sheets", data.WorksheetName);
                var cells = Assert.Single(data.Rows).Cells;
                Assert.Equal(new object[] { 101.0, "Plan", true }, cells.Select(c => c.Value));
                Assert.Equal(new[] { "Numeric", "String", "Boolean" }, data.Columns.Select(c => c.NPOIDataType.ToString()));
                Assert.Equal(data.Columns.Select(c => c.ColumnId), cells.Select(c => c.ColumnId));
            }
            finally
            {
                File.Delete(path);
            }
        }

        public interface IGreeter { string Greet(); }
        public class Greeter : IGreeter { public string Greet() => "hello"; }
        public class Counter { public int Value { get; set; } }

        public class Client
        {
            public Client(IGreeter greeter) { Greeter = greeter; }
            public IGreeter Greeter { get; }
            [InjectDependency] private Counter _counter;
            [InjectDependency] public Counter CounterProperty { get; set; }
            public Counter Counter => _counter;
        }

        public class EnvironmentClient
        {
            public EnvironmentClient([InjectFromEnvironmentVariable("GLYPH_TEST_VALUE")] string value) { Value = value; }
            public string Value { get; }
        }

        [Fact]
        public void DependencyInjectorConstructsWithInjectedConstructorArgumentsAndFields()
        {
            var injector = DependencyInjector.Instance;
            injector.AddLazy<IGreeter, Greeter>();
            var counter = new Counter { Value = 7 };
            injector.AddSet(counter);

            var client = injector.DynamicConstruct<Client>();

            Assert.Equal("hello", client.Greeter.Greet());
            Assert.Same(counter, client.Counter);
            Assert.Same(counter, client.CounterProperty);

            var other = new Counter { Value = 1 };
            Assert.Same(other, injector.DynamicConstruct<Client>(other).Counter);
        }

        [Fact]
        public void DependencyInjectorFillsParametersFromCustomInjectables()
        {
            Environment.SetEnvironmentVariable("GLYPH_TEST_VALUE", "from environment");
            Assert.Equal("from environment", DependencyInjector.Instance.DynamicConstruct<EnvironmentClient>().Value);
            Assert.Null(DependencyInjector.Instance.DynamicConstruct<IGreeterWithoutImplementation>());
        }

        public interface IGreeterWithoutImplementation { }

        [Fact]
        public void GiftWrappingKeepsOnlyTheHull()
        {
            var square = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 4, 0), new Vector3(0, 4, 0) };
            var inside = new List<Vector3> { new Vector3(2, 2, 0), new Vector3(1, 3, 0), new Vector3(2, 0, 0) };
            var hull = GiftWrapping.GrahamScanCompute(square.Concat(inside).ToList());
            Assert.Equal(square.OrderBy(p => p.X).ThenBy(p => p.Y), hull.OrderBy(p => p.X).ThenBy(p => p.Y));

            var points = new List<DrawingPoint> { new DrawingPoint(0, 0), new DrawingPoint(5, 0), new DrawingPoint(5, 5), new DrawingPoint(0, 5), new DrawingPoint(2, 3) };
            var jarvis = GiftWrapping.ConvexHull(points);
            Assert.Equal(4, jarvis.Count);
            Assert.DoesNotContain(new DrawingPoint(2, 3), jarvis);
        }

        [Theory]
        [InlineData("A9", "A10")]
        [InlineData("Z", "AA")]
        [InlineData("B-12", "B-13")]
        public void IncrementAlphanumStringCarries(string from, string expected)
        {
            Assert.Equal(expected, StringUtil.IncrementAlphanumString(from));
        }
    }
}
