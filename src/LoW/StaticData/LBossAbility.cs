/*
 * Declares three LBossAbility values, with None as the default zero value.
 */
namespace NetMonitor.LoW.StaticData {
	enum LBossAbility {
		None,
		ImmuneToPhysical,
		ImmuneToMagic,
	}
}
