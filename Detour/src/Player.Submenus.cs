using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.Graphics;
using PalmEngine;
using Detour.Sfx;
using Detour.ScreenComponents;

#if WINDOWS
using System.Windows.Forms;
using Graph = System.Drawing.Graphics;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using D3dColor = System.Drawing.Color;
using Brushes = System.Drawing.Brushes;
#endif

namespace Detour
{
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
        public void ResetInGameMenu() {
            SetSelectedIconButtonItemById(MenuItemId.BuildRoad);
            MenuItemChanged(null, null);
        }

        public float CalcCooldown(int menuItemId) {
            if (Gm.IsSurvival || Gm.IsTurretDefense)
                return 0.001f; // effectively: always ready

            return CooldownTable[(MenuItemId)menuItemId];
        }

        private void SetupEconomySubmenu(bool editor) {
            InGame3DButtonComponent EconomyOption;

            if (!Gm.IsTurretDefense) {
                EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.PoliceModel.ModelId,
                    new ScreenComponent.ClickHandler(InGameMenuHandler));
                EconomyOption.HotKeyTip = "F4";
                EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
                EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, -10, 0) * Matrix.CreateScale(5.9f);
                EconomyOption.ClientInt = 30;
                EconomyOption.Tooltip = Properties.Resources.menu_bribe;
                EconomyOption.Description = Properties.Resources.btip_bribe;
                EconomyOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.BribeCost);
                EconomyOption.CooldownTimeWhenClicked = CalcCooldown(EconomyOption.ClientInt);
                EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.ProtestorsModel1.ModelId,
                    new ScreenComponent.ClickHandler(InGameMenuHandler));
                EconomyOption.HotKeyTip = "F5";
                EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
                EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, -55, 0) * Matrix.CreateScale(3.1f);
                EconomyOption.ClientInt = 31;
                EconomyOption.Tooltip = Properties.Resources.menu_charity;
                EconomyOption.Description = Properties.Resources.btip_charity;
                EconomyOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.CharityCost);
                EconomyOption.CooldownTimeWhenClicked = CalcCooldown(EconomyOption.ClientInt);
            }
            else {
                EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.WetlandsModel.ModelId,
                    new ScreenComponent.ClickHandler(InGameMenuHandler));
                EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
                EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, -120, 0) * Matrix.CreateScale(2f);
                EconomyOption.ClientInt = 205;
                EconomyOption.Tooltip = Properties.Resources.menu_wetlandstile;
                EconomyOption.Description = Properties.Resources.btip_wetlandstile;
                EconomyOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.PlaceWetlands);
                EconomyOption.CooldownTimeWhenClicked = CalcCooldown(EconomyOption.ClientInt);
                EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.RockyModel.ModelId,
                    new ScreenComponent.ClickHandler(InGameMenuHandler));
                EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
                EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, -120, 0) * Matrix.CreateScale(2f);
                EconomyOption.ClientInt = 206;
                EconomyOption.Tooltip = Properties.Resources.menu_rockytile;
                EconomyOption.Description = Properties.Resources.btip_rockytile;
                EconomyOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.PlaceRough);
                EconomyOption.CooldownTimeWhenClicked = CalcCooldown(EconomyOption.ClientInt);
            }
            EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.TurretGroundModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            EconomyOption.HotKeyTip = "F6";
            EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
            EconomyOption.WorldMatrix = Matrix.CreateRotationZ(.3f) * 
                Matrix.CreateTranslation(0, -35, 0) * Matrix.CreateScale(4);
            EconomyOption.ClientInt = 51;
            EconomyOption.Tooltip = Properties.Resources.menu_groundturret;
            EconomyOption.Description = Properties.Resources.btip_groundturret;
            EconomyOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.GroundTurretCost);
            EconomyOption.CooldownTimeWhenClicked = CalcCooldown(EconomyOption.ClientInt);
            EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.TurretAirModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            EconomyOption.HotKeyTip = "F7";
            EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
            EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, 0, 0) *
                Matrix.CreateScale(4);
            EconomyOption.ClientInt = 50;
            EconomyOption.Tooltip = Properties.Resources.menu_airturret;
            EconomyOption.Description = Properties.Resources.btip_airturret;
            EconomyOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.AirTurretCost);
            EconomyOption.CooldownTimeWhenClicked = CalcCooldown(EconomyOption.ClientInt);
            if (!Gm.IsSurvival) {
                EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.ScannerTowerModel.ModelId,
                    new ScreenComponent.ClickHandler(InGameMenuHandler));
                EconomyOption.HotKeyTip = "F8";
                EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
                EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, -100, 0) *
                    Matrix.CreateScale(3);
                EconomyOption.ClientInt = 53;
                EconomyOption.Tooltip = Properties.Resources.menu_scannertower;
                EconomyOption.Description = Properties.Resources.btip_scannertower;
                EconomyOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.ScannerTowerCost);
                EconomyOption.CooldownTimeWhenClicked = CalcCooldown(EconomyOption.ClientInt);
            }
            if (Gm.IsTurretDefense) {
                EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.MineModel.ModelId,
                    new ScreenComponent.ClickHandler(InGameMenuHandler));
                EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
                EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, -90, 0) *
                    Matrix.CreateScale(2);
                EconomyOption.ClientInt = 201;
                EconomyOption.Tooltip = Properties.Resources.menu_mine;
                EconomyOption.Description = Properties.Resources.btip_goldmine;
                EconomyOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.PlaceGoldMineCost);
                EconomyOption.CooldownTimeWhenClicked = CalcCooldown(EconomyOption.ClientInt);
            }
        }

        private void SetupEconomyEditorSubmenu(bool editor) {
            InGame3DButtonComponent EconomyOption;

            EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.TurretGroundModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
            EconomyOption.HotKeyTip = "F6";
            EconomyOption.WorldMatrix = Matrix.CreateRotationZ(.3f) *
                Matrix.CreateTranslation(0, -35, 0) * Matrix.CreateScale(4);
            EconomyOption.ClientInt = 51;
            EconomyOption.Tooltip = Properties.Resources.menu_groundturret;
            EconomyOption.Description = Properties.Resources.btip_groundturret;
            EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.TurretAirModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
            EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, 0, 0) *
                Matrix.CreateScale(4);
            EconomyOption.ClientInt = 50;
            EconomyOption.HotKeyTip = "F7";
            EconomyOption.Tooltip = Properties.Resources.menu_airturret;
            EconomyOption.Description = Properties.Resources.btip_airturret;
            EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.ScannerTowerModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
            EconomyOption.HotKeyTip = "F8";
            EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, -100, 0) *
                Matrix.CreateScale(3);
            EconomyOption.ClientInt = 53;
            EconomyOption.Tooltip = Properties.Resources.menu_scannertower;
            EconomyOption.Description = Properties.Resources.btip_scannertower;
            EconomyOption = new InGame3DButtonComponent(EconomyButtonList, DetourModel.DonutShopModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            EconomyOption.OnFocus = new EventHandler(MenuItemChanged);
            EconomyOption.HotKeyTip = "7";
            EconomyOption.WorldMatrix = Matrix.CreateTranslation(0, -120, 0) * Matrix.CreateScale(1.75f);
            EconomyOption.ClientInt = 52;
            EconomyOption.Tooltip = Properties.Resources.menu_donutshop;
            EconomyOption.Description = Properties.Resources.btip_donutshop;
        }

        private void SetupTurretUpgradesSubmenu(bool editor) {
            UpgradeTurretArmorButton = new InGameIconButtonComponent(UpgradeTurretButtonList,
                "GUI\\icon_turretup_armor", new ScreenComponent.ClickHandler(InGameMenuHandler));
            UpgradeTurretArmorButton.OnFocus = new EventHandler(MenuItemChanged);
            UpgradeTurretArmorButton.ClientInt = 207;
            UpgradeTurretArmorButton.Tooltip = Properties.Resources.menu_upgrade_turret_armor;
            UpgradeTurretArmorButton.Description = Properties.Resources.btip_upgrade_armor;
            UpgradeTurretArmorButton.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.UpgradeTurretArmorCost);
            UpgradeTurretArmorButton.CooldownTimeWhenClicked = CalcCooldown(UpgradeTurretArmorButton.ClientInt);
            UpgradeTurretDamageButton = new InGameIconButtonComponent(UpgradeTurretButtonList,
                "GUI\\icon_turretup_damage", new ScreenComponent.ClickHandler(InGameMenuHandler));
            UpgradeTurretDamageButton.OnFocus = new EventHandler(MenuItemChanged);
            UpgradeTurretDamageButton.ClientInt = 208;
            UpgradeTurretDamageButton.Tooltip = Properties.Resources.menu_upgrade_turret_damage;
            UpgradeTurretDamageButton.Description = Properties.Resources.btip_upgrade_turret_damage;
            UpgradeTurretDamageButton.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.UpgradeTurretDamageCost);
            UpgradeTurretDamageButton.CooldownTimeWhenClicked = CalcCooldown(UpgradeTurretDamageButton.ClientInt);
            UpgradeTurretRangeButton = new InGameIconButtonComponent(UpgradeTurretButtonList,
                "GUI\\icon_turretup_ranged", new ScreenComponent.ClickHandler(InGameMenuHandler));
            UpgradeTurretRangeButton.OnFocus = new EventHandler(MenuItemChanged);
            UpgradeTurretRangeButton.ClientInt = 209;
            UpgradeTurretRangeButton.Tooltip = Properties.Resources.menu_upgrade_turret_range;
            UpgradeTurretRangeButton.Description = Properties.Resources.btip_upgrade_turret_range;
            UpgradeTurretRangeButton.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.UpgradeTurretRangeCost);
            UpgradeTurretRangeButton.CooldownTimeWhenClicked = CalcCooldown(UpgradeTurretRangeButton.ClientInt);
            UpgradeTurretRateOfFireButton = new InGameIconButtonComponent(UpgradeTurretButtonList,
                "GUI\\icon_turretup_rof", new ScreenComponent.ClickHandler(InGameMenuHandler));
            UpgradeTurretRateOfFireButton.OnFocus = new EventHandler(MenuItemChanged);
            UpgradeTurretRateOfFireButton.ClientInt = 210;
            UpgradeTurretRateOfFireButton.Tooltip = Properties.Resources.menu_upgrade_turret_rate;
            UpgradeTurretRateOfFireButton.Description = Properties.Resources.btip_upgrade_turret_rate;
            UpgradeTurretRateOfFireButton.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.UpgradeTurretRateOfFireCost);
            UpgradeTurretRateOfFireButton.CooldownTimeWhenClicked = CalcCooldown(UpgradeTurretRateOfFireButton.ClientInt);
        }

        private void SetupVehicleSubmenu(bool editor) {
            InGame3DButtonComponent vehicleOption;

            if (!Gm.IsSurvival) {
                LaunchTruckButton = vehicleOption = new InGame3DButtonComponent(VehicleButtonList, DetourModel.TruckModel.ModelId,
                    new ScreenComponent.ClickHandler(InGameMenuHandler));
                vehicleOption.HotKeyTip = "4";
                vehicleOption.OnFocus = new EventHandler(MenuItemChanged);
                vehicleOption.WorldMatrix = Matrix.CreateTranslation(0, -20, 0) * Matrix.CreateScale(4);
                vehicleOption.ClientInt = 5;
                vehicleOption.Tooltip = Properties.Resources.menu_sendtruck;
                vehicleOption.Description = Properties.Resources.btip_sendtruck;
                vehicleOption.CooldownTimeWhenClicked = CalcCooldown(vehicleOption.ClientInt);
                vehicleOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.LaunchTruckCost);
            }
            UpgradeTruckButton = new InGameIconButtonComponent(VehicleButtonList, "GUI\\fastertruck1_icon",
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            UpgradeTruckButton.HotKeyTip = "5";
            UpgradeTruckButton.OnFocus = new EventHandler(MenuItemChanged);
            UpgradeTruckButton.ClientInt = 6;
            UpgradeTruckButton.Tooltip = Properties.Resources.menu_fastertruck1;
            UpgradeTruckButton.Description = Properties.Resources.btip_fastertruck;
            UpgradeTruckButton.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.TruckUpgradeCost);
            UpgradeTruckButton.CooldownTimeWhenClicked = CalcCooldown(UpgradeTruckButton.ClientInt);
            vehicleOption = new InGame3DButtonComponent(VehicleButtonList, DetourModel.StreetSweeperModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            vehicleOption.HotKeyTip = "6";
            vehicleOption.OnFocus = new EventHandler(MenuItemChanged);
            vehicleOption.WorldMatrix = Matrix.CreateTranslation(0, -20, 0) * Matrix.CreateScale(7);
            vehicleOption.ClientInt = 9;
            vehicleOption.Tooltip = Properties.Resources.menu_streetsweeper;
            vehicleOption.Description = Properties.Resources.btip_streetsweep;
            vehicleOption.CooldownTimeWhenClicked = CalcCooldown(vehicleOption.ClientInt);
            vehicleOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.LaunchSweeperCost);
            vehicleOption = new InGame3DButtonComponent(VehicleButtonList, DetourModel.DonutShopModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            vehicleOption.HotKeyTip = "7";
            vehicleOption.OnFocus = new EventHandler(MenuItemChanged);
            vehicleOption.WorldMatrix = Matrix.CreateTranslation(0, -120, 0) * Matrix.CreateScale(1.75f);
            vehicleOption.ClientInt = 52;
            vehicleOption.Tooltip = Properties.Resources.menu_donutshop;
            vehicleOption.Description = Properties.Resources.btip_donutshop;
            vehicleOption.CooldownTimeWhenClicked = CalcCooldown(vehicleOption.ClientInt);
            vehicleOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.DonutShopCost);
            InGameIconButtonComponent shieldTruckButton = new InGameIconButtonComponent(VehicleButtonList,
                "GUI\\shieldtruck_icon", new ScreenComponent.ClickHandler(InGameMenuHandler));
            shieldTruckButton.HotKeyTip = "8";
            shieldTruckButton.OnFocus = new EventHandler(MenuItemChanged);
            shieldTruckButton.ClientInt = 21;
            shieldTruckButton.Tooltip = Properties.Resources.menu_shieldtruck;
            shieldTruckButton.Description = Properties.Resources.btip_shieldtruck;
            shieldTruckButton.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.ShieldTruckCost);
            shieldTruckButton.CooldownTimeWhenClicked = CalcCooldown(shieldTruckButton.ClientInt);
        }

        private void SetupWeaponsSubmenu(bool editor) {
            InGame3DButtonComponent weaponOption;

            if (!Gm.IsSurvival) {
                weaponOption = new InGame3DButtonComponent(WeaponsButtonListButtonList, DetourModel.DynamiteModel.ModelId,
                    new ScreenComponent.ClickHandler(InGameMenuHandler));
                weaponOption.HotKeyTip = "9";
                weaponOption.OnFocus = new EventHandler(MenuItemChanged);
                weaponOption.WorldMatrix = Matrix.CreateTranslation(0, -50, 0) * Matrix.CreateScale(5.5f);
                weaponOption.ClientInt = 40;
                weaponOption.Tooltip = Properties.Resources.menu_smallbomb;
                weaponOption.Description = Properties.Resources.btip_smallbomb;
                weaponOption.CooldownTimeWhenClicked = CalcCooldown(weaponOption.ClientInt);
                weaponOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.SmallBombCost);
            }
            weaponOption = new InGame3DButtonComponent(WeaponsButtonListButtonList, DetourModel.MissileModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            weaponOption.HotKeyTip = "0";
            weaponOption.OnFocus = new EventHandler(MenuItemChanged);
            weaponOption.WorldMatrix = Matrix.CreateScale(2.1f);
            weaponOption.ClientInt = 41;
            weaponOption.Tooltip = Properties.Resources.menu_largebomb;
            weaponOption.Description = Properties.Resources.btip_largebomb;
            weaponOption.CooldownTimeWhenClicked = CalcCooldown(weaponOption.ClientInt);
            weaponOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.BigBombCost);
            weaponOption = new InGame3DButtonComponent(WeaponsButtonListButtonList, DetourModel.EmpBombModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            weaponOption.HotKeyTip = "F1";
            weaponOption.OnFocus = new EventHandler(MenuItemChanged);
            weaponOption.WorldMatrix = Matrix.CreateScale(2.1f);
            weaponOption.ClientInt = 42;
            weaponOption.Tooltip = Properties.Resources.menu_empbomb;
            weaponOption.Description = Properties.Resources.btip_empbomb;
            weaponOption.CooldownTimeWhenClicked = CalcCooldown(weaponOption.ClientInt);
            weaponOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.EmpBombCost);
            if (!Gm.IsSurvival) {
                InGameIconButtonComponent scanOption = new InGameIconButtonComponent(WeaponsButtonListButtonList,
                    "GUI\\scan_icon", new ScreenComponent.ClickHandler(InGameMenuHandler));
                scanOption.HotKeyTip = "F2";
                scanOption.OnFocus = new EventHandler(MenuItemChanged);
                scanOption.ClientInt = 20;
                scanOption.Tooltip = Properties.Resources.menu_scan;
                scanOption.Description = Properties.Resources.btip_scan;
                scanOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.ScanForTacksCost);
                scanOption.CooldownTimeWhenClicked = CalcCooldown(scanOption.ClientInt);
            }
            weaponOption = new InGame3DButtonComponent(WeaponsButtonListButtonList, DetourModel.NailsModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            weaponOption.HotKeyTip = "F3";
            weaponOption.OnFocus = new EventHandler(MenuItemChanged);
            weaponOption.WorldMatrix = Matrix.CreateScale(2.1f);
            weaponOption.ClientInt = 43;
            weaponOption.Tooltip = Properties.Resources.menu_nails;
            weaponOption.Description = Properties.Resources.btip_nails;
            weaponOption.CooldownTimeWhenClicked = CalcCooldown(weaponOption.ClientInt);
            weaponOption.MoneyNeededDelegate = new TileBuildCost.BuildCostCalculator(BuildCostCalc.DropNailsCost);
        }

        private void SetupTerrainSubmenu(bool editor) {
            InGame3DButtonComponent terrainOption = new InGame3DButtonComponent(TerrainButtonList, DetourModel.MountainModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            terrainOption.OnFocus = new EventHandler(MenuItemChanged);
            terrainOption.Description = Properties.Resources.btip_mountaintile;
            terrainOption.ClientInt = 104;
            terrainOption.Tooltip = Properties.Resources.menu_mountaintile;
            terrainOption = new InGame3DButtonComponent(TerrainButtonList, DetourModel.JaggedMountainModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            terrainOption.OnFocus = new EventHandler(MenuItemChanged);
            terrainOption.Description = Properties.Resources.btip_jaggedmountaintile;
            terrainOption.ClientInt = 105;
            terrainOption.Tooltip = Properties.Resources.menu_jaggedmountaintile;
            terrainOption.WorldMatrix = Matrix.CreateTranslation(0, -120, 0) * Matrix.CreateScale(2f);
            terrainOption = new InGame3DButtonComponent(TerrainButtonList, DetourModel.RockyModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            terrainOption.OnFocus = new EventHandler(MenuItemChanged);
            terrainOption.Description = Properties.Resources.btip_rockytile;
            terrainOption.ClientInt = 106;
            terrainOption.Tooltip = Properties.Resources.menu_rockytile;
            terrainOption.WorldMatrix = Matrix.CreateTranslation(0, -120, 0) * Matrix.CreateScale(2f);
            terrainOption = new InGame3DButtonComponent(TerrainButtonList, DetourModel.RubbleModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            terrainOption.OnFocus = new EventHandler(MenuItemChanged);
            terrainOption.Description = Properties.Resources.btip_rubbletile;
            terrainOption.ClientInt = 110;
            terrainOption.Tooltip = Properties.Resources.menu_rubbletile;
            terrainOption = new InGame3DButtonComponent(TerrainButtonList, DetourModel.WetlandsModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            terrainOption.OnFocus = new EventHandler(MenuItemChanged);
            terrainOption.Description = Properties.Resources.btip_wetlandstile;
            terrainOption.ClientInt = 108;
            terrainOption.Tooltip = Properties.Resources.menu_wetlandstile;
            terrainOption = new InGame3DButtonComponent(TerrainButtonList, DetourModel.TreesModel.ModelId,
                new ScreenComponent.ClickHandler(InGameMenuHandler));
            terrainOption.OnFocus = new EventHandler(MenuItemChanged);
            terrainOption.Description = Properties.Resources.btip_treestile;
            terrainOption.ClientInt = 109;
            terrainOption.WorldMatrix = Matrix.CreateTranslation(0, -100, 0) * Matrix.CreateScale(2f);
            terrainOption.Tooltip = Properties.Resources.menu_treestile;
        }
    }
}
