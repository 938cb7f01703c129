// Stand-in for Nancy 1.x written for this project: only the members it calls. Application pipelines and the bootstrapper interface.
namespace Nancy.Bootstrapper;

public interface IPipelines
{
    BeforePipeline BeforeRequest { get; set; }
    AfterPipeline AfterRequest { get; set; }
}

public interface INancyBootstrapper
{
    void Initialise();
}

internal class Pipelines : IPipelines
{
    public BeforePipeline BeforeRequest { get; set; } = new BeforePipeline();
    public AfterPipeline AfterRequest { get; set; } = new AfterPipeline();

    public Pipelines Clone() => new Pipelines { BeforeRequest = BeforeRequest.Clone(), AfterRequest = AfterRequest.Clone() };
}
