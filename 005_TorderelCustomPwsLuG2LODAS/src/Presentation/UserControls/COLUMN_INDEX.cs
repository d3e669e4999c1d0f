/*
 * Positions follow declaration order, from CI_CONSULT at 0 to CI_STATE at 6.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.UserControls
{
    public enum COLUMN_INDEX 
    {
        CI_CONSULT,
        CI_CLIENT,
        CI_CLIENT_SPEC,
        CI_CLIENT_NAME,
        CI_APPLY_LA,
        CI_DATE_TO,
        CI_STATE      
    }
}
