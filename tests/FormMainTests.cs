/*
 * Runs the app end to end on the console device against the local SOAP server, which one Servidor
 * fixture starts once per test class as a separate dotnet process serving a random APK. Each test
 * seeds preferences in its own storage folder, starts the device and presses a button on the first
 * dialog, then sends text commands. The checks cover the rendered screen, the output log, the
 * saved preferences and the downloaded file. Executar waits for FormMain before its commands and
 * for the busy dialog to close after them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Android;
using View;
using Xunit;

namespace Tests;

// The server stand-in, as the solution builds it, on a free loopback port.
public sealed class Servidor : IDisposable
{
    /// <summary>
    /// Morto gets a port that was free when probed and that nothing here listens on, so it serves
    /// as an unreachable server.
    /// </summary>
    public readonly string Url, Morto = "http://127.0.0.1:" + PortaLivre();
    /// <summary>
    /// 700 × 1024 = 716800 random bytes, and 716800 / 1048576 ≈ 0.68 MB, the size the download test
    /// looks for.
    /// </summary>
    public readonly byte[] Apk = new byte[700 * 1024];
    private readonly Process processo;

    public Servidor()
    {
        // GetTempFileName creates a file, so a folder with the same name plus .d holds the APK.
        string pasta = Directory.CreateDirectory(Path.GetTempFileName() + ".d").FullName;
        new Random().NextBytes(Apk);
        File.WriteAllBytes(pasta + "/VendasInstall.apk", Apk);
        string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Servidor/bin/Debug/net10.0/Servidor.dll");
        var inicio = new ProcessStartInfo("dotnet", $"{dll} http://127.0.0.1:0 {pasta}") { UseShellExecute = false, RedirectStandardOutput = true };
        inicio.EnvironmentVariables["Logging__LogLevel__Default"] = "Warning";
        processo = Process.Start(inicio);
        // This blocks until the server prints its first line, which is the address it actually
        // bound in place of port 0.
        Url = processo.StandardOutput.ReadLine();
    }

    private static int PortaLivre()
    {
        var ouvinte = new TcpListener(IPAddress.Loopback, 0);
        ouvinte.Start();
        int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
        ouvinte.Stop();
        return porta;
    }

    public void Dispose() => processo.Kill();
}

public class FormMainTests : IClassFixture<Servidor>
{
    private readonly Servidor servidor;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh storage folder.
    /// </summary>
    private readonly string armazenamento = Path.GetTempFileName() + ".d";
    private readonly StringWriter saida = new StringWriter();
    private Device device;

    public FormMainTests(Servidor servidor) => this.servidor = servidor;

    private void Iniciar(string resposta, string urlDownload = "")
    {
        Directory.CreateDirectory(armazenamento + "/shared_prefs");
        // This seeds URLDOWNLOAD, in the XML form the SharedPreferences stub loads, before the
        // device starts.
        File.WriteAllText(armazenamento + "/shared_prefs/preferences.xml", $"<map><string name=\"URLDOWNLOAD\">{urlDownload}</string></map>");
        device = Device.Start(typeof(FormMain).Assembly.Location, armazenamento, saida);
        Executar("click " + resposta);
    }

    // Runs the console commands, then waits until the busy dialog closes.
    private string Executar(params string[] comandos)
    {
        // Device.Start only queues the launch, so commands wait until FormMain is on top.
        device.WaitFor(t => t.StartsWith("== FormMain"));
        Array.ForEach(comandos, device.Execute);
        // This returns once no ProgressDialog is rendered; WaitFor throws after 600 polls of 50 ms
        // each, about 30 seconds.
        return device.WaitFor(t => !t.Contains("ProgressDialog"));
    }

    private string Confirmar(string url, string empresa) => Executar("menu menuConfirmarUrlServidor", "type txtServidor " + url, "click btnConf", "type txtEmpresa " + empresa, "click btnConfirmar");

    [Fact]
    public void SplashAbreFormMainComAsViewsDoMain()
    {
        Iniciar("Allow");
        Assert.Equal("== FormMain \"briviVex Instalador\"\n  txtEmpresa EditText \"\"\n  btnConfirmar Button \"Confirmar\"\n  btnSair Button \"Sair\"", Executar());
    }

    [Fact]
    public void NegarPermissaoMostraPermissoesEFecharEncerra()
    {
        Iniciar("Deny");
        Assert.Contains("\"Permissões\"", Executar());
        Executar("click Fechar");
        Assert.True(device.Ended.IsSet);
    }

    [Fact]
    public void DialogoDoServidorTestaEPassaAUsarONovoEndereco()
    {
        Iniciar("Allow");
        Assert.Contains("O nome da empresa informado não foi encontrado", Confirmar(servidor.Url, "Inexistente"));
        Assert.Contains("Conexão estabelecida com sucesso!", Executar("click OK", "menu menuConfirmarUrlServidor", "click btnTest"));
        Assert.Contains("Servidor inacessível!", Executar("click OK", "type txtServidor " + servidor.Morto, "click btnTest"));
        Assert.Contains("O nome da empresa informado não foi encontrado", Executar("click OK", "back", "click btnConfirmar"));
    }

    [Fact]
    public void EmpresaConhecidaSalvaServidorEBaixaOApk()
    {
        Iniciar("Allow", servidor.Url + "/downloads/apk/VendasInstall.apk");
        Assert.DoesNotContain("AlertDialog", Confirmar(servidor.Url, "Exemplo"));
        // The test searches the whole output log for the progress text, because the final screen
        // no longer shows the closed progress dialog.
        Assert.Contains("0.68 de 0.68 MB (100%)", saida.ToString());
        Assert.Contains("\"WEBSERVICE\">https://vendas.exemplo.example</string>\n  <boolean name=\"ESIGMAINSTALL\" value=\"true\"", File.ReadAllText(armazenamento + "/shared_prefs/preferences.xml"));
        // The stub's external files folder lands under files in the storage folder, and the test
        // compares the saved APK with the served one byte for byte.
        Assert.Equal(servidor.Apk, File.ReadAllBytes(armazenamento + "/files/VendasInstall.apk"));
    }

    [Fact]
    public void ErrosAparecemComSeusTitulos()
    {
        Iniciar("Allow", servidor.Morto);
        Assert.Contains("\"Erro de conexão\"\n     Não há conexão com a internet", Executar("wifi off", "click btnConfirmar"));
        Executar("click OK", "wifi on");
        Assert.Contains("\"Instalador briviVex\"\n     Servidor inacessível!", Confirmar(servidor.Morto, "Exemplo"));
        Executar("click OK");
        Assert.Contains("\"Erro\"\n     Ops! Ocorreu um erro inesperado.", Confirmar(servidor.Url, "Exemplo"));
    }
}
