/*
 * Console entry point that packs the current directory. Without a profile file it only offers to
 * generate one and then exits. With a profile, it first turns any listed siot zip packages into
 * plugin folders, then builds and packs the package. It rolls that normalization back whether
 * packing succeeds or fails, and every path ends by waiting for Enter.
 */
using CMS.HotPlug.Core;
using CMS.HotPlug.Core.Builders;
using CMS.HotPlug.Packer.Siot;
using System.Text;

namespace CMS.HotPlug.Packer;

/// <summary>
/// 打包程序主类
/// </summary>
class Program
{
    /// <summary>
    /// 主体调用函数
    /// </summary>
    /// <param name="args">输入参数</param>
    /// <exception cref="Exception">异常</exception>
    private static async Task Main(string[] args)
    {
        var packageBuilder = new DirectoryPackageBuilder(options =>
        {
            options.PackageType = Core.Enum.PackageType.Uplift;
            options.DirectoryPath = Directory.GetCurrentDirectory();
        });
        var profileFullName = Path.Combine(Directory.GetCurrentDirectory(), PackageBuilder.PROFILE_NAME);
        if (!File.Exists(profileFullName))
        {
            // The answer is compared case-insensitively: "y" calls the generator with false, "y
            // --siot" calls it with true, and any other answer exits without generating.
            Console.WriteLine("配置文件不存在, 是否生成一个初始配置文件?(y/y --siot/n)");
            var key = Console.ReadLine();
            if ("y".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                var initProfileFullName = await packageBuilder.GenerateProfileAsync(false);
                Console.WriteLine("初始配置文件生成成功: " + initProfileFullName);
            }
            if ("y --siot".Equals(key, StringComparison.CurrentCultureIgnoreCase))
            {
                var initProfileFullName = await packageBuilder.GenerateProfileAsync(true);
                Console.WriteLine("初始配置文件生成成功: " + initProfileFullName);
            }
            Console.WriteLine("按Enter退出");
            Console.ReadLine();
            // The run ends here even after a profile is generated, so packing needs a second run.
            return;
        }
        try
        {
            // This must come before the normalizer opens siot zips with GBK entry-name encoding,
            // which .NET only supplies through the code-pages provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var normalizer = new SiotNormalizer((options) =>
            {
                options.PackageType = Core.Enum.PackageType.Uplift;
                options.DirectoryPath = Directory.GetCurrentDirectory();
            });
            var normalizerInfo = await normalizer.NormalizeAsync();

            try
            {
                // Building happens only after normalization, while the extracted siot folders and
                // the rewritten profile are in place.
                var package = await packageBuilder.BuildAsync();
                var packer = new PackagePacker(package);
                Console.WriteLine("打包中...");
                var packageFullName = await packer.PackAsync();
                Console.WriteLine("打包成功, 路径: " + packageFullName);
            }
            finally
            {
                // Runs whether building or packing succeeded or threw, so the extracted folders
                // are removed and the profile restored before an error reaches the outer catch.
                await SiotNormalizer.DeNormalizeAsync(normalizerInfo);
            }
        }
        catch (Exception ex)
        {
            // Only the exception message is shown, not its type or stack trace.
            Console.WriteLine("打包失败, " + ex.Message);
        }
        Console.WriteLine("结束, 按Enter退出");
        Console.ReadLine();
    }
}
