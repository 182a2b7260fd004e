// Stand-in for the installer's web server: the SOAP service, answering from empresas.txt, and the APK.
// Usage: Servidor http://127.0.0.1:PORT FOLDER (port 0: any free one); it prints its address once it listens.
using System.ServiceModel;
using SoapCore;

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls(args[0]);
builder.Services.AddSoapCore().AddSingleton<AndroidService>();
var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<AndroidService>("/android/android.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.MapGet("/downloads/apk/VendasInstall.apk", () => Results.File(Path.GetFullPath(Path.Combine(args[1], "VendasInstall.apk"))));
app.Start();
Console.WriteLine(app.Urls.First());
app.WaitForShutdown();

[ServiceContract(Namespace = "http://tempuri.org/")]
public class AndroidService
{
    [OperationContract]
    public bool Ativo() => true;

    // From the line "empresa;versao;urlServidor": "versao;urlServidor", or ";".
    [OperationContract]
    public string GetConfigCliente(string cliente)
    {
        string[] campos = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "empresas.txt"))
            .Select(linha => linha.Split(';'))
            .FirstOrDefault(c => c[0] == cliente);
        return campos == null ? ";" : campos[1] + ";" + campos[2];
    }
}
