/*
 * Two parallel enums of 18 entries each, in matching order, so casting one to the other by integer
 * pairs a language with its code, for example English to en_US or Swedish to sv_SE.
 */
namespace RenmeVia.PlatformHandlers
{
	public enum AvailableLanguages
	{
		English,
		French,
		Italian,
		German,
		Spanish_ES,
		Spanish_MX,
		Russian,
		Polish,
		Portuguese_PT,
		Portuguese_BR,
		Japanese,
		Korean,
		Chinese_Traditional,
		Chinese_Simplified,
		Turkish,
		Arabic,
		Thai,
		Swedish
	}
	
	public enum AvailableLanguagesAbbreviation
	{
		en_US,
		fr_FR,
		it_IT,
		de_DE,
		es_ES,
		es_MX,
		ru,
		pl,
		pt_PT,
		pt_BR,
		ja,
		ko,
		zn_TW,
		zn_CN,
		tr,
		ar,
		th,
		sv_SE
	}
}
