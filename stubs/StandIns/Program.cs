// Starts the stand-ins of the outside servers on 127.0.0.1 for a run of the web site (the tests start their own):
// the OpenAI-compatible LLM endpoint, the SMTP listener (port 2525 unless an argument names another) and the
// investigation orchestrator over that endpoint. Prints their addresses and each mail received; Ctrl+C stops them.
using SmtpListener;
using Stubs.AiInvestigationAgent;
using Stubs.OpenAiCompatible;

using var llm = new OpenAiCompatibleServer();
using var smtp = new LocalSmtpListener(args.Length > 0 ? int.Parse(args[0]) : 2525);
using var orchestrator = new AgentOrchestratorServer(llm.BaseUrl);
Console.WriteLine($"LLM endpoint (OpenAI-compatible): {llm.BaseUrl}");
Console.WriteLine($"SMTP server: {smtp.Host} port {smtp.Port}");
Console.WriteLine($"Investigation orchestrator: {orchestrator.BaseUrl}");

var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
var seen = 0;
while (!stop.IsCancellationRequested)
{
    foreach (var mail in smtp.Messages.Skip(seen).ToList())
    {
        Console.WriteLine($"mail from {mail.From} to {string.Join(", ", mail.To)}");
        seen++;
    }
    try { await Task.Delay(500, stop.Token); } catch (OperationCanceledException) { }
}
