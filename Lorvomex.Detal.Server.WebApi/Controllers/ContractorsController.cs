/*
 * Exposes contractor lookups and changes over HTTP by turning each request into a MediatR query or
 * command, sending it, and handing the result to ResolveResult with two callbacks. The first
 * callback shapes the success response. The second maps the FailedResponse code carried by a
 * failure to a status, and any code an action doesn't list falls through to 400 with the payload.
 * The controller keeps no state beyond the mediator, and every action sits behind the class-level
 * JwtAuthorize attribute.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[JwtAuthorize]
[ApiController]
public class ContractorsController : ControllerBase
{
    private readonly IMediator mediator;

    public ContractorsController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [HttpGet]
    public async Task<IActionResult> Get()
    => this.ResolveResult(await mediator.Send(new RetrieveContracotrsQuery()), (data) =>
    {
        return Ok(data);
    },
    (data, err) =>
    {
        return err switch
        {
            FailedResponse.NotFound => NotFound(),
            _ => BadRequest(data)
        };
    }
    );

    [HttpGet]
    [Route("ByFilters")]
    public async Task<IActionResult> GetByFilters([FromQuery] string? searchingPhrase, [FromQuery] int? sorting)
        => this.ResolveResult(await mediator.Send(new RetrieveContractorsByFiltersQuery(searchingPhrase, sorting)), (data) =>
        {
            return Ok(data);
        },
        (data, err) =>
        {
            return err switch
            {
                FailedResponse.NotFound => NotFound(),
                _ => BadRequest(data)
            };
        }
        );

    [HttpGet]
    [Route("ByClientCard/{cardNumber}")]
    public async Task<IActionResult> GetByClientCard(string cardNumber)
        => this.ResolveResult(await mediator.Send(new RetrieveContractorByClientCardQuery(cardNumber)), (data) =>
        {
            return Ok(data);
        },
        (data, err) =>
        {
            // Unlike adding and updating, an archived contractor here answers 404 with the payload
            // rather than the Gone helper, and Unauthorized also carries the payload.
            return err switch
            {
                FailedResponse.Unauthorized => Unauthorized(data),
                FailedResponse.ContractorIsArchived => NotFound(data),
                _ => BadRequest(data)
            };
        }
        );

    [HttpGet]
    [Route("ByNip/{nip:length(10)}/GUS")]
    public async Task<IActionResult> GetFromGus(string nip, CancellationToken cancellationToken)
        => this.ResolveResult(await mediator.Send(new RetrieveContractorsFromGUSQuery(nip, cancellationToken)), (data) =>
        {
            return Ok(data);
        },
    (data, err) =>
        {
            return err switch
            {
                FailedResponse.NotFound => NotFound(),
                _ => BadRequest(data)
            };
        }
    );

    [HttpGet]
    [Route("ByNip/{nip:length(10)}")]
    public async Task<IActionResult> GetFromLorvomexByNip(string nip)
    => this.ResolveResult(await mediator.Send(new RetrieveContractorsFromLorvomexByNipQuery(nip)), (data) =>
        {
            return Ok(data);
        },
        (data, err) =>
        {
            return err switch
            {
                FailedResponse.NotFound => NotFound(),
                _ => BadRequest(data)
            };
        }
    );

    [HttpGet]
    [Route("ByPesel/{pesel:length(11)}")]
    public async Task<IActionResult> GetFromLorvomexByPesel(string pesel)
        => this.ResolveResult(await mediator.Send(new RetrieveContractorsFromLorvomexByPeselQuery(pesel)), (data) =>
        {
            return Ok(data);
        },
        (data, err) =>
        {
            return err switch
            {
                FailedResponse.NotFound => NotFound(),
                _ => BadRequest(data)
            };
        }
    );

    [HttpGet]
    [Route("{id:int}")]
    public async Task<IActionResult> Get(int id)
    => this.ResolveResult(await mediator.Send(new RetrieveContractorByIdQuery(id)), (data) =>
        {
            return Ok(data);
        },
        (data, err) =>
        {
            return err switch
            {
                FailedResponse.NotFound => NotFound(),
                _ => BadRequest(data)
            };
        }
    );

    [HttpPost]
    public async Task<IActionResult> AddContractor([FromBody] AddContractorCommand contractor)
    => this.ResolveResult(await mediator.Send(contractor), (data) =>
         {
             // The Location header is built for the by-id action from data.Id, so a successful
             // result must carry the contractor's Id.
             return CreatedAtAction(nameof(Get), new { id = data.Id }, data);
         },
        (data, err) =>
        {
            return err switch
            {
                FailedResponse.Unauthorized => Unauthorized(data),
                FailedResponse.ContractorAlreadyExistsException => Conflict(data),
                FailedResponse.ContractorIsArchived => this.Gone(data),
                _ => BadRequest(data)
            };
        }
    );

    [HttpPut]
    public async Task<IActionResult> UpdateContractor([FromBody] UpdateContractorCommand contractor)
    => this.ResolveResult(await mediator.Send(contractor), (data) =>
        {
            // Success answers the same way as adding: 201 with a Location pointing at the by-id
            // action built from data.Id.
            return CreatedAtAction(nameof(Get), new { id = data.Id }, data);
        },
        (data, err) =>
        {
            return err switch
            {
                FailedResponse.Unauthorized => Unauthorized(data),
                FailedResponse.ContractorIsArchived => this.Gone(data),
                _ => BadRequest(data)
            };
        }
    );

    [HttpPut]
    [Route("UpdateClientCard")]
    public async Task<IActionResult> UpdateContractorClientCard([FromBody] UpdateContractorClientCardCommand command)
    => this.ResolveResult(await mediator.Send(command), () =>
    {
        return NoContent();
    }, (data, err) =>
    {
        return err switch
        {
            FailedResponse.Unauthorized => Unauthorized(data),
            FailedResponse.ClientCardIsAlreadyInUse => Conflict(data),
            _ => BadRequest(data)
        };
    });
}
