// Example of the helper libraries, one subcommand each:
//   log <fileName> <componentName> <message>     configure the logger and write a line at each level
//   mail <host> <port> <from> <to> <subject> <body> [attachment...]   send through SMTP
//   o365 <clientId> | o365-send <token> <to>     the Office 365 client (its cloud is absent here)
//   fixref                                       the reference fixer facade
//   pdf <destination> <source.pdf>...            join PDF files in order
using CalvoTo.Advance.Helpers.Logger;
using DorleTix.Pdf;
using NorraBex;
using NpsEmailingClients;

switch (args.FirstOrDefault())
{
    case "log":
        LoggerFactory.SetLoggerConfiguration(new LoggerConfiguration { PlaceholderFileName = args[1], PlaceholderComponentName = args[2] });
        var logger = LoggerFactory.GetInstance<Program>();
        logger.TraceID = Guid.NewGuid().ToString("N")[..8];
        logger.Debug(args[3]);
        logger.Info(args[3]);
        logger.Warn(args[3]);
        logger.Error(args[3]);
        Console.WriteLine($"Log file: {LoggerFactory.GetLogFileName()} (trace {logger.TraceID})");
        LoggerFactory.ReleaseResources();
        break;
    case "mail":
        var extra = args.Skip(7).ToList();
        Console.WriteLine(Mail.SendEmail(args[1], int.Parse(args[2]), args[5], args[6], args[3], args[4], "", "", "", "", 0, "", extra));
        break;
    case "o365":
        var client = new Office365Client();
        client.SetClientId(args[1]);
        Console.WriteLine($"GetAuthorization: {client.GetAuthorization()}");
        break;
    case "o365-send":
        Console.WriteLine($"SendMail: {Office365Client.SendMail(args[1], "Body", "Subject", args[2], "", "", "", new List<string>())}");
        break;
    case "fixref":
        try
        {
            ReferenceFixerFacade.FixReferences(typeof(Program));
            Console.WriteLine("References fixed.");
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            Console.WriteLine($"The fixer ran and stopped: {e.InnerException?.Message}");
        }
        break;
    case "pdf":
        PdfTools.ConcatenateFiles(args.Skip(2).ToList(), args[1]);
        Console.WriteLine($"Wrote {args[1]}");
        break;
    default:
        Console.WriteLine("Subcommands: log, mail, o365, o365-send, fixref, pdf (see the comment at the top of Program.cs)");
        return 1;
}
return 0;
