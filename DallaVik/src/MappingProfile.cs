using AutoMapper;
using BusinessLogic.Repo.Domain;
using BusinessObjects;
using BusinessObjects.BusinessObjects;

namespace DallaVik;

/// <summary>The maps between the database entities and the business objects DataService uses.</summary>
public class MappingProfile : Profile
{
    public MappingProfile()
    {
        CreateMap<DBBot, TradeBot>();
        CreateMap<DBSymbol, Symbol>();
        CreateMap<DBAdviser, Adviser>();
        CreateMap<DBAlert, DataAlert>();
        CreateMap<AbstractAlert, DBAlert>();
        CreateMap<DBTerminal, Terminal>();
    }
}
