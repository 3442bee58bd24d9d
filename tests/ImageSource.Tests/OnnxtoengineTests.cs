using ImageSource.Onnx;
using System;
using System.IO;
using Xunit;

namespace ImageSource.Tests
{
    /// <summary>
    /// Onnx转Engine: trtexec is looked up on PATH, so these tests change the process's PATH and
    /// stay in one class to run one after the other.
    /// </summary>
    public class OnnxtoengineTests : IDisposable
    {
        private readonly string path = Environment.GetEnvironmentVariable("PATH");

        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(folder, true);
        }

        private static string StubsFolder()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "stubs", "trtexec")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "stubs");
        }

        [Fact]
        public void ConvertsOnnxToEngineFileBesideIt()
        {
            Environment.SetEnvironmentVariable("PATH", StubsFolder() + Path.PathSeparator + path);
            string onnxPath = Path.Combine(folder, "model.onnx");
            File.WriteAllBytes(onnxPath, new byte[] { 8, 1, 2, 3 });
            string erro = "";

            Assert.True(Onnxtoengine.TrytoConvert(onnxPath, ref erro), erro);

            Assert.Equal(new byte[] { 8, 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "model.engine")));
            Assert.False(Onnxtoengine.IsRun);
        }

        [Fact]
        public void FailsWithMessageOnMissingOnnxOrMissingTrtexec()
        {
            Environment.SetEnvironmentVariable("PATH", StubsFolder() + Path.PathSeparator + path);
            string erro = "";
            Assert.False(Onnxtoengine.TrytoConvert(Path.Combine(folder, "missing.onnx"), ref erro));
            Assert.Contains("不存在", erro);

            Environment.SetEnvironmentVariable("PATH", folder);
            string onnxPath = Path.Combine(folder, "model.onnx");
            File.WriteAllBytes(onnxPath, new byte[] { 8 });
            erro = "";
            Assert.False(Onnxtoengine.TrytoConvert(onnxPath, ref erro));
            Assert.Contains("trtexec", erro);
            Assert.False(File.Exists(Path.Combine(folder, "model.engine")));
            Assert.False(Onnxtoengine.IsRun);
        }
    }
}
