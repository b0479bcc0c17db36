using System;
using BridaVan.eNotas;

// Does what a COM client does: fills a Util from its four arguments and asks it to upload the logo.
class Program
{
    static int Main(string[] args)
    {
        var util = new Util { EmpresaId = args[0], APIKey = args[1], Url = args[2], Logotipo = args[3] };
        if (util.UploadLogo())
        {
            Console.WriteLine("Logotipo enviado.");
            return 0;
        }
        Console.WriteLine(util.LastError);
        return 1;
    }
}
