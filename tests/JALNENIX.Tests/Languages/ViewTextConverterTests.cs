using System.Globalization;
using JALNENIX.Services.AppLanguages;
using Xunit;

namespace JALNENIX.Tests.Languages
{
    public class ViewTextConverterTests
    {
        private readonly ViewTextConverter _converter = new ViewTextConverter();

        [Theory]
        // The culture has no file of its own, so its language file answers...
        [InlineData("fr-CA", "TestPrint", "Title", "Impression de test")]
        // ...and a key the language file leaves out comes from the base file.
        [InlineData("fr-CA", "TestPrint", "DateValue", "{0} {1}")]
        [InlineData("en-US", "TestPrint", "Title", "Test print")]
        [InlineData("fr-CA", "TestPrint", "NoSuchKey", "")]
        [InlineData("en-US", "NoSuchSection", "Title", "")]
        public void GetString_FollowsCultureLanguageAndBaseFiles(string culture, string section, string key, string expected)
        {
            Assert.Equal(expected, _converter.GetString(section, key, new CultureInfo(culture)));
        }
    }
}
