/*
 * Checks UrlService against the local Pki server. UrlIsValid must be true for a stored page and
 * false for a path that answers 404. downloadFile must write the bytes to disk, or throw
 * UrlException when nothing answers.
 */
using System.IO;
using UrlUtil;
using Xunit;

namespace Security.Tests
{
    public class UrlUtilTests
    {
        private readonly Pki pki = Pki.Local;

        [Fact]
        public void UrlIsValid_IsTrueOnlyForAPageThatAnswers()
        {
            pki.Put("pagina.html", new byte[] { 1 });
            Assert.True(UrlService.UrlIsValid(pki.BaseUrl + "pagina.html"));
            Assert.False(UrlService.UrlIsValid(pki.BaseUrl + "no-existe.html"));
        }

        [Fact]
        public void DownloadFile_WritesTheFileOrThrowsUrlException()
        {
            pki.Put("descarga.bin", new byte[] { 1, 2, 3 });
            string file = Pki.TempFolder() + "descarga.bin";
            Assert.True(UrlService.downloadFile(pki.BaseUrl + "descarga.bin", file));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
            // Nothing is expected to listen on loopback port 1. The failed connection must surface
            // as UrlException with a message starting "Error en acceso a Red".
            var e = Assert.Throws<UrlException>(() => UrlService.downloadFile("http://127.0.0.1:1/nada", file + "2"));
            Assert.StartsWith("Error en acceso a Red", e.Message);
        }
    }
}
