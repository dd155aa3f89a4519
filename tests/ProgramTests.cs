/*
 * Runs the Backend assembly's entry point in-process through reflection, capturing console output,
 * and checks that output and what happens to the request file. The constructor writes a fresh
 * self-signed certificate beside the test executable and switches the process-wide current
 * directory to a new temporary folder, so a run without arguments finds push_apple.xml there. Each
 * test writes its request files with Request, then passes their paths to Run.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

// Runs the program's own entry point as a user would, on request files written to a new working
// directory, with a throwaway development certificate beside the test's executable.
public class ProgramTests
{
    const string Token = "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef";
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public ProgramTests()
    {
        using var key = ECDsa.Create();
        // The subject holds the development environment name, which ApplePushChannelSettings
        // requires in the certificate subject when production is false.
        var request = new CertificateRequest("CN=Apple Development IOS Push Services: com.example.app", key, HashAlgorithmName.SHA256);
        using var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "brarolio_dev.p12"), cert.Export(X509ContentType.Pfx, "CERT_PASSWORD"));
        Directory.SetCurrentDirectory(dir);
    }

    string Request(string name, string apple)
    {
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, "<pushservice><apple>" + apple + "</apple></pushservice>");
        return path;
    }

    static string Run(params string[] args)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // DoNotWrapExceptions lets Assert.Throws see the program's own exception rather than a
        // TargetInvocationException.
        Assembly.Load("Backend").EntryPoint.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { args }, null);
        return output.ToString();
    }

    [Fact]
    public void SendsFromNamedFileAndDeletesIt()
    {
        var path = Request("request.xml", "<msg>Hello</msg><token>" + Token + "</token><production>false</production><badge>3</badge>"
            + "<sound>ping.aiff</sound><data><datatyp>article</datatyp><datacontent>4711</datacontent></data>");

        // The data pair becomes a top-level key, article, whose value is the datacontent text.
        Assert.Contains("Sent: Apple -> {\"aps\":{\"alert\":\"Hello\",\"sound\":\"ping.aiff\",\"badge\":3},\"article\":\"4711\"}", Run(path));
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void SendsFromDefaultFileAndKeepsIt()
    {
        Request("push_apple.xml", "<msg>Hi</msg><token>" + Token + "</token>");

        // With only msg and token given, the output shows sound default and badge 0.
        Assert.Contains("Sent: Apple -> {\"aps\":{\"alert\":\"Hi\",\"sound\":\"default\",\"badge\":0}}", Run());
        Assert.True(File.Exists("push_apple.xml"));
    }

    [Fact]
    public void DropsCustomItemWithOnlyOneOfItsParts()
    {
        var path = Request("request.xml", "<token>" + Token + "</token><data><datatyp>article</datatyp></data>");

        Assert.Contains("Sent: Apple -> {\"aps\":{\"alert\":\"\",\"sound\":\"default\",\"badge\":0}}", Run(path));
    }

    [Fact]
    public void ErrorPathsEndTheRunAsTheProgramDefines()
    {
        var missing = Path.Combine(dir, "missing.xml");
        // A missing file ends the run with just its path printed.
        Assert.Equal(missing + Environment.NewLine, Run(missing));

        var live = Request("live.xml", "<token>" + Token + "</token><production>true</production>");
        // A production request with the development certificate also prints only the path and
        // leaves the file in place.
        Assert.Equal(live + Environment.NewLine, Run(live));
        Assert.True(File.Exists(live));

        Assert.Throws<FormatException>(() => Run(Request("production.xml", "<production>yes</production>")));
        Assert.Throws<OverflowException>(() => Run(Request("badge.xml", "<badge>40000</badge>")));
        Assert.Contains("Failure: Apple -> The device token is not 64 hex digits", Run(Request("token.xml", "<token>abc</token>")));
    }
}
