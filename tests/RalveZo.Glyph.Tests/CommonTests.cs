using System;
using RalveZo.Common.DependencyInjection;
using RalveZo.Common.DependencyInjection.CustomInjectables;
using RalveZo.Common.Utils;
using Xunit;

namespace RalveZo.Glyph.Tests
{
    public class CommonTests
    {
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
