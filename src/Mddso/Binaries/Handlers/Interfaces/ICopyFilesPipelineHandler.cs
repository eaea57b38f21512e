/*
 * MediatR handler contract for the copy-files pipeline command, which returns no value.
 */
using MediatR;
using Jalridex.Mddso.Binaries.Models.Remediation;

namespace Jalridex.Mddso.Binaries.Handlers.Interfaces;

internal interface ICopyFilesPipelineHandler : IRequestHandler<CopyFilesPipelineCommandRequest>;
