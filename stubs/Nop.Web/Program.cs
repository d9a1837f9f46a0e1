// Stand-in for the host (nopCommerce's Nop.Web): the program that loads the plug-in. Not the real host.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
app.Run();
