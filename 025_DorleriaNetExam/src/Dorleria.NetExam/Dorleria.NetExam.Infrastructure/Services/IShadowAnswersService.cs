/*
 * Extends IService over ShadowAnswer with an upsert that returns a ShadowAnswer.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface IShadowAnswersService : IService<ShadowAnswer>
    {
        ShadowAnswer Upsert(ShadowAnswer answer);
    }
}
