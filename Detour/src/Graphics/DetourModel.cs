/*
 * Wraps each placed scene model with per-instance drawing state and keeps static registries of the
 * shared Model objects. LoadModels runs once. It loads content models through MakeModel, builds
 * procedural spheres and planes, and fills ModelIDToModel, ModelNameToMID and ModelTypeToModelID.
 * GetInstance later turns a Model or an id from those maps into a DetourModel through the Scene.
 * The Is...Test helpers mostly compare a Model by reference against the loaded static fields, so
 * they can only return true after LoadModels has run. The per-instance team colour, tint, alpha,
 * shadow and blueprint settings feed IsEqual, HashKey and SetShaderParameters, and
 * DrawRotationModelIcon renders a registered model into a small viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PalmEngine;
using PalmEngine.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Windows.Forms;

namespace Detour.Graphics
{
    /// <summary>
    /// A ModelInstance that adds game-side classification and five drawing settings. Two instances
    /// that share a Model count as equal only when all five settings also match.
    /// </summary>
    public class DetourModel : ModelInstance
    {
        /// <summary>
        /// None is the "not yet resolved" marker that TheType starts from. Undefined is what
        /// TheType settles on when a model's name is missing from ModelNameToModelType, or when the
        /// name is mapped to Undefined on purpose, as the prop paths are.
        /// </summary>
        public enum ModelType
        {
            Water, Grass, Trees, Rocks, Rubble, Wetlands, City, Road, Bridge, BridgeDamaged, AddOnMine, AddOnGarage,
            Factory, FactoryBroken, Mountain, JaggedMountain, Tunnel, Protestors, RoadBlock, AirTurret, GroundTurret, BaseTurret, DonutShop, ScannerTower, Farm, Undefined, None
        }

        public object ClientData;

        /// <summary>
        /// Shared identity matrix passed by ref to scene creation. Nothing should assign to it.
        /// </summary>
        public static Matrix IdentityMat = Matrix.Identity;

        /// <summary>
        /// Maps a content path to its game type and is read only by TheType. Several paths can
        /// share one type; for example, all the road variants and tile_suburbia give Road. The Add
        /// calls in the static constructor throw if a path is listed twice.
        /// </summary>
        private static Dictionary<String, ModelType> ModelNameToModelType = new Dictionary<string, ModelType>();
        /// <summary>
        /// Maps a content path, or a short hand-picked name for procedural meshes, to its numeric
        /// id. It is filled by MakeModel and by the procedural blocks in LoadModels, and the first
        /// id registered for a name wins.
        /// </summary>
        public static Dictionary<String, int> ModelNameToMID = new Dictionary<string, int>();
        public static Dictionary<int, String> MIDToModelName = new Dictionary<int, string>();

        /// <summary>
        /// Runs once before the first use of the class, so TheType can resolve names even before
        /// LoadModels has been called.
        /// </summary>
        static DetourModel()
        {
            ModelNameToModelType.Add("Models\\FBX\\tile_roaddefault", ModelType.Road);
            ModelNameToModelType.Add("Models\\FBX\\tile_roaddefault2", ModelType.Road);
            ModelNameToModelType.Add("Models\\FBX\\tile_roadnone", ModelType.Road);
            ModelNameToModelType.Add("Models\\FBX\\tile_roadquad", ModelType.Road);
            ModelNameToModelType.Add("Models\\FBX\\tile_roadtri", ModelType.Road);
            ModelNameToModelType.Add("Models\\FBX\\tile_roadturn", ModelType.Road);
            ModelNameToModelType.Add("Models\\FBX\\tile_suburbia", ModelType.Road);
            ModelNameToModelType.Add("Models\\FBX\\tile_tunnel", ModelType.Tunnel);
            ModelNameToModelType.Add("Models\\FBX\\tile_mountain", ModelType.Mountain);
            ModelNameToModelType.Add("Models\\FBX\\tile_jaggedmountain", ModelType.JaggedMountain);
            ModelNameToModelType.Add("Models\\FBX\\tile_city", ModelType.City);
            ModelNameToModelType.Add("Models\\FBX\\tile_trees", ModelType.Trees);
            ModelNameToModelType.Add("Models\\FBX\\tile_garage", ModelType.AddOnGarage);
            ModelNameToModelType.Add("Models\\FBX\\tile_goldmine", ModelType.AddOnMine);
            ModelNameToModelType.Add("Models\\FBX\\tile_bridge", ModelType.Bridge);
            ModelNameToModelType.Add("Models\\FBX\\tile_bridgedamaged", ModelType.BridgeDamaged);
            ModelNameToModelType.Add("Models\\FBX\\tile_wetlands", ModelType.Wetlands);
            ModelNameToModelType.Add("Models\\FBX\\tile_rocky", ModelType.Rocks);
            ModelNameToModelType.Add("Models\\FBX\\tile_rubble", ModelType.Rubble);
            // tile_blank is the grass tile, which matches the path LoadModels gives GrassModel.
            ModelNameToModelType.Add("Models\\FBX\\tile_blank", ModelType.Grass);
            ModelNameToModelType.Add("Models\\FBX\\tile_factory", ModelType.Factory);
            ModelNameToModelType.Add("Models\\FBX\\tile_factory_broken", ModelType.FactoryBroken);
            ModelNameToModelType.Add("Models\\FBX\\prop_protestors1", ModelType.Protestors);
            ModelNameToModelType.Add("Models\\FBX\\prop_protestors2", ModelType.Protestors);
            ModelNameToModelType.Add("Models\\FBX\\prop_protestors3", ModelType.Protestors);
            ModelNameToModelType.Add("Models\\FBX\\prop_protestors4", ModelType.Protestors);
            ModelNameToModelType.Add("Models\\FBX\\prop_roadblock", ModelType.RoadBlock);
            ModelNameToModelType.Add("Models\\FBX\\prop_largebomb", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_empbomb", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_mushroomcloud", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_mushroomcloudstem", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_nails", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_cannonblast", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_pointer", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_policecar", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_streetsweeper", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_dynamite", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\bg_menubackground", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_truckbubble", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\prop_truck", ModelType.Undefined);
            ModelNameToModelType.Add("Models\\FBX\\tile_airturret", ModelType.AirTurret);
            ModelNameToModelType.Add("Models\\FBX\\tile_groundturret", ModelType.GroundTurret);
            ModelNameToModelType.Add("Models\\FBX\\tile_baseturret", ModelType.BaseTurret);
            ModelNameToModelType.Add("Models\\FBX\\tile_donutshop", ModelType.DonutShop);
            ModelNameToModelType.Add("Models\\FBX\\tile_satellite", ModelType.ScannerTower);
            ModelNameToModelType.Add("Models\\FBX\\tile_farm", ModelType.Farm);
        }

        #region Model Variables

        public static Model WaterModel;
        public static Model GrassModel;
        public static Model TunnelModel;
        public static Model FactoryModel;
        public static Model FactoryBrokenModel;
        public static Model BridgeDamagedModel;
        public static Model MushroomcloudModel;
        public static Model MushroomcloudStemModel;
        public static Model NoBuildZoneModel;
        public static Model GoArrowModel;
        public static Model GoTextModel;
        public static Model RefractionSphereModel;
        public static Model EMPBombRippleModel;
        public static Model CannonBlastModel;
        public static Model TruckBubbleModel;
        public static Model FoamModel1;
        public static Model FoamModel2;
        public static Model TruckModel;
        public static Model TruckModelBrickSkin;
        public static Model TruckModelCamoSkin;
        public static Model TruckModelAquariumSkin;
        public static Model TruckModelCarnivalSkin;
        public static Model TruckModelEvilSkin;
        public static Model TruckModelGirlySkin;
        public static Model TruckModelHippySkin;
        public static Model TruckModelHolySkin;
        public static Model TruckModelHotrodSkin;
        public static Model TruckModelMedievalSkin;
        public static Model TruckModelSkeletonSkin;
        public static Model TruckModelToxicSkin;
        public static Model TruckModelDetourSkin;
        public static Model TruckModelValentineSkin;
        public static Model TurretGroundModel;
        public static Model TurretAirModel;
        public static Model ScannerTowerModel;
        public static Model TurretCircleModel;
        public static Model TurretCircleModelBack;
        public static Model BombReticleModel;
        public static Model EMPReticleModel;
        public static Model TurretBaseModel;
        public static Model DonutShopModel;
        public static Model StreetSweeperModel;
        public static Model PoliceModel;
        public static Model DynamiteModel;
        public static Model MissileModel;
        public static Model EmpBombModel;
        public static Model FarmModel;
        public static Model NailsModel;
        public static Model MountainModel;
        public static Model JaggedMountainModel;
        public static Model RockyModel;
        public static Model ProtestorsModel1;
        public static Model ProtestorsModel2;
        public static Model ProtestorsModel3;
        public static Model ProtestorsModel4;
        public static Model WetlandsModel;
        public static Model TreesModel;
        public static Model CityModel;
        public static Model GarageModel;
        public static Model MineModel;
        public static Model RoadblockModel;
        public static Model RubbleModel;
        public static Model BridgeModel;
        public static Model RoadLoneModel;
        public static Model RoadEndModel;
        public static Model RoadStraightModel;
        public static Model RoadStraightModel2;
        public static Model RoadTurnModel;
        public static Model RoadTriModel;
        public static Model RoadQuadModel;
        public static Model PointerConeModel;
        public static Model PointerJackhammerModel;
        public static Model SuburbiaModel;
        #endregion

        #region ModelID Variables

        /// <summary>
        /// The id-to-model registry that GetInstance(int) and DrawRotationModelIcon read.
        /// Dictionary.Add throws on a repeated id. Inside MakeModel that exception is caught and
        /// turned into a null model, but in the procedural blocks of LoadModels it is not caught.
        /// </summary>
        public static Dictionary<int, Model> ModelIDToModel = new Dictionary<int, Model>();
        /// <summary>
        /// Holds the first id registered for each type, and only types passed to the four-argument
        /// MakeModel appear here. For example, Road maps to 70 because RoadStraightModel is
        /// registered before the other road tiles.
        /// </summary>
        public static Dictionary<ModelType, int> ModelTypeToModelID = new Dictionary<ModelType, int>();
        #endregion

        #region Model Test Accessors

        /// <summary>
        /// Tells whether this model is used for roadway
        /// </summary>
        public bool IsRoadway
        {
            // Each instance property below forwards this.model, the shared Model behind the
            // instance, to the matching static test. The answer therefore depends only on which
            // Model the instance draws, not on its tint or team colour.
            get { return IsRoadwayTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used for a roadblock
        /// </summary>
        public bool IsRoadblock
        {
            get { return IsRoadblockTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used for a tunnel piece
        /// </summary>
        public bool IsTunnel
        {
            get { return IsTunnelTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on a mountain tile
        /// </summary>
        public bool IsMountain
        {
            get { return IsMountainTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on a jagged mountain
        /// </summary>
        public bool IsJaggedMountain
        {
            get { return IsJaggedMountainTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on city tiles
        /// </summary>
        public bool IsCity
        {
            get { return IsCityTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on tree tiles
        /// </summary>
        public bool IsTrees
        {
            get { return IsTreesTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on garages.
        /// </summary>
        public bool IsAddonGarage
        {
            get { return IsAddonGarageTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on goldmines.
        /// </summary>
        public bool IsAddonMine
        {
            get { return IsAddonMineTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on bridges.
        /// </summary>
        public bool IsBridge
        {
            get { return IsBridgeTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on damaged bridges.
        /// </summary>
        public bool IsBridgeDamaged
        {
            get { return IsBridgeDamagedTest(this.model); }
        }

        /// <summary>
        /// Tells whether this model is used on wetlands
        /// </summary>
        public bool IsWetlands
        {
            get { return IsWetlandsTest(this.model); }
        }

        public bool IsWater
        {
            get { return IsWaterTest(this.model); }
        }

        public bool IsRocky
        {
            get { return IsRockyTest(this.model); }
        }

        public bool IsGrass
        {
            get { return IsGrassTest(this.model); }
        }

        public bool IsAirTurret
        {
            get { return IsAirTurretTest(this.model); }
        }

        public bool IsGroundTurret
        {
            get { return IsGroundTurretTest(this.model); }
        }

        public bool IsDonutShop
        {
            get { return IsDonutShopTest(this.model); }
        }

        public bool IsFactory
        {
            get { return IsFactoryTest(this.model); }
        }

        public bool IsBrokenFactory
        {
            get { return IsBrokenFactoryTest(this.model); }
        }

        public bool IsBaseTurret
        {
            get { return IsBaseTurretTest(this.model); }
        }

        public bool IsScannerTower
        {
            get { return IsScannerTowerTest(this.model); }
        }

        public static bool IsRoadwayTest(Model model)
        {
            // Unlike the reference checks below, this compares the integer ModelType that the
            // four-argument MakeModel stamps on the model. Every tile registered with
            // ModelType.Road passes, from id 70 through 77, which includes tile_suburbia.
            return ((int)(model.ModelType) == (int)ModelType.Road);
        }

        public static bool IsRoadblockTest(Model model)
        {
            // This and the following tests compare by reference against the static fields. A null
            // field makes the test false for every real model, so a failed load leaves that
            // category empty.
            return (model == RoadblockModel);
        }

        public static bool IsTunnelTest(Model model)
        {
            return (model == TunnelModel);
        }

        public static bool IsMountainTest(Model model)
        {
            return (model == MountainModel);
        }

        public static bool IsJaggedMountainTest(Model model)
        {
            return (model == JaggedMountainModel);
        }

        public static bool IsCityTest(Model model)
        {
            return (model == CityModel);
        }

        public static bool IsTreesTest(Model model)
        {
            return (model == TreesModel);
        }

        public static bool IsAddonGarageTest(Model model)
        {
            return (model == GarageModel);
        }

        public static bool IsAddonMineTest(Model model)
        {
            return (model == MineModel);
        }

        public static bool IsBridgeTest(Model model)
        {
            return (model == BridgeModel);
        }

        public static bool IsBridgeDamagedTest(Model model)
        {
            return (model == BridgeDamagedModel);
        }

        public static bool IsWetlandsTest(Model model)
        {
            return (model == WetlandsModel);
        }

        public static bool IsRockyTest(Model model)
        {
            // Rubble counts as rocky here, although TheType tells them apart.
            return (model == RockyModel || model == RubbleModel);
        }

        public static bool IsSuburbiaTest(Model model)
        {
            return (model == SuburbiaModel);
        }

        public static bool IsFarmTest(Model model)
        {
            return (model == FarmModel);
        }

        public static bool IsGrassTest(Model model)
        {
            return (model == GrassModel);
        }

        public static bool IsWaterTest(Model model)
        {
            return (model == WaterModel);
        }

        public static bool IsAirTurretTest(Model model)
        {
            return (model == TurretAirModel);
        }

        public static bool IsGroundTurretTest(Model model)
        {
            return (model == TurretGroundModel);
        }

        public static bool IsDonutShopTest(Model model)
        {
            return (model == DonutShopModel);
        }

        public static bool IsFactoryTest(Model model)
        {
            return (model == FactoryModel);
        }

        public static bool IsBrokenFactoryTest(Model model)
        {
            return (model == FactoryBrokenModel);
        }

        public static bool IsBaseTurretTest(Model model)
        {
            return (model == TurretBaseModel);
        }

        public static bool IsScannerTowerTest(Model model)
        {
            return (model == ScannerTowerModel);
        }
        #endregion

        #region Instance Variables

        private bool isBlueprint = false;
        private ModelType type = ModelType.None;
        private Vector3 teamColor = Vector3.One;
        private Vector3 tint = Vector3.One;
        private float alpha = 1.0f;
        private bool castsShadows = true;

        public Matrix ClientBaseMatrix;

        #endregion

        #region Variable Accessors

        public int ModelID
        {
            // Reads the id that MakeModel or LoadModels stored on the shared Model, so every
            // instance of the same model reports the same value.
            get { return model.ModelId; }
        }

        public Tile NearestTile
        {
            get
            {
                // Dividing by the tile spacing turns world units into tile units, and the int
                // casts truncate toward zero. For example, a translation of (2.7s, 0, 1.2s), where
                // s is Scenario.TileSpacing, gives the point (2, 1). World Z becomes the board
                // row.
                Vector3 translate = World.Translation / Scenario.TileSpacing;
                Point boardPoint = new Point((int)translate.X, (int)translate.Z);
                // Off-board positions give null instead of an index error. The board is indexed
                // row first, so Y selects the row and X the column.
                if (DetourBase.Sc.IsOnBoard(ref boardPoint))
                {
                    return DetourBase.Sc.Board[boardPoint.Y][boardPoint.X];
                }

                return null;
            }
        }

        public ModelType TheType
        {
            get
            {
                // The type is resolved lazily, on first read, from the model's name and then
                // cached in the field. A model whose name is not a key, such as tile_water or
                // prop_pointer2, caches Undefined. Later reads never look the name up again.
                if (type == ModelType.None)
                {
                    if (ModelNameToModelType.ContainsKey(model.Name))
                        type = ModelNameToModelType[model.Name];
                    else
                        type = ModelType.Undefined;
                }

                return type;
            }
        }

        public Vector3 TeamColor
        {
            get
            {
                return teamColor;
            }
            set
            {
                // The change check avoids rebuilding DrawingTeamColor and calling
                // ModelEqualChanged when the same colour is assigned again. Building a Color from
                // a Vector3 clamps each component to the 0 to 1 range, while teamColor keeps the
                // unclamped value.
                if (teamColor != value)
                {
                    teamColor = value;
                    // The drawing colour is kept in step with the stored team colour. This happens
                    // only when the value actually changes.
                    this.DrawingTeamColor = new Color(value);
                    ModelEqualChanged();
                }
            }
        }

        public Vector3 Tint
        {
            get
            {
                return tint;
            }
            set
            {
                // Tint is compared by IsEqual and written into HashKey, so a change is reported
                // through ModelEqualChanged the same way as the other settings.
                if (tint != value)
                {
                    tint = value;
                    ModelEqualChanged();
                }
            }
        }

        public float Alpha
        {
            get
            {
                return alpha;
            }
            // Unlike the other setters, this one calls ModelEqualChanged on every assignment, even
            // when the value is unchanged.
            set
            {
                alpha = value;
                ModelEqualChanged();
            }
        }

        public bool CastsShadows
        {
            get
            {
                return castsShadows;
            }
            set
            {
                // The default is true, so a new instance casts shadows and its HashKey carries the
                // "s" marker until this is switched off.
                if (castsShadows != value)
                {
                    castsShadows = value;
                    ModelEqualChanged();
                }
            }
        }

        public bool IsBlueprint
        {
            get
            {
                return isBlueprint;
            }
            set
            {
                if (isBlueprint != value)
                {
                    isBlueprint = value;
                    ModelEqualChanged();
                }
            }
        }

        #endregion

        #region Instance Methods
        /// <summary>
        /// Pushes the per-instance colour and alpha to any shader. Shadow, blueprint and tint
        /// settings go only to shaders that are LightingShaders. The base call runs last, so its
        /// values apply after these.
        /// </summary>
        protected override void SetShaderParameters(ref Shader shader)
        {
            // The colour and alpha are set on every shader type. Only a LightingShader also
            // receives the shadow, blueprint and diffuse tint values.
            shader.Color = TeamColor;
            shader.Alpha = Alpha;

            LightingShader ls = shader as LightingShader;
            if (ls != null)
            {
                ls.CastsShadows = castsShadows;
                ls.DrawBlueprint = isBlueprint;
                ls.DiffuseColor = tint;
            }

            base.SetShaderParameters(ref shader);
        }
        #endregion

        #region Specialized Creation

        public static void LoadModels(Scene scene, ContentManager Content)
        {
            // WaterModel acts as the "already loaded" flag. When it is non-null, repeated calls do
            // nothing, which prevents the Add calls on ModelIDToModel from running twice.
            if (WaterModel == null)
            {
                // The "as" casts give null if the loaded shader is of another class. The
                // refraction shader and the two alpha shaders are then handed on to the sphere and
                // plane builders as they are.
                RefractionShader refraction = Content.Load<Shader>("Models\\Shaders\\RefractionShader") as RefractionShader;
                LightingShader lighting = Content.Load<Shader>("Models\\Shaders\\LightingShader") as LightingShader;
                BasicShader alphaShader = Content.Load<Shader>("Models\\Shaders\\AlphaShader") as BasicShader;
                BasicShader alphaTestShader = Content.Load<Shader>("Models\\Shaders\\AlphaTestShader") as BasicShader;

                // Water is registered first with its type, so ModelTypeToModelID maps Water to 0
                // and the stamped ModelType on this model is Water.
                WaterModel = MakeModel(Content, "Models\\FBX\\tile_water",0,ModelType.Water);
                GrassModel = MakeModel(Content, "Models\\FBX\\tile_blank",1,ModelType.Grass);
                // MakeModel returns null on any load failure, so a missing grass model is reported
                // to the user. Loading then continues with the other models.
                if (GrassModel == null)
                {
                    MessageBox.Show("Failed to load graphics objects. (Graphics card incompatible). Break #4487");
                }
                // Each call returns null instead of throwing when its content fails to load. The
                // assignments go on, so later models still load and only the matching static field
                // stays null.
                TunnelModel = MakeModel(Content, "Models\\FBX\\tile_tunnel",3,ModelType.Tunnel);
                FactoryModel = MakeModel(Content, "Models\\FBX\\tile_factory",4,ModelType.Factory);
                FactoryBrokenModel = MakeModel(Content, "Models\\FBX\\tile_factory_broken", 5, ModelType.FactoryBroken);                
                BridgeDamagedModel = MakeModel(Content, "Models\\FBX\\tile_bridgedamaged", 6, ModelType.BridgeDamaged);
                MushroomcloudModel = MakeModel(Content, "Models\\FBX\\prop_mushroomcloud", 7);
                MushroomcloudStemModel = MakeModel(Content, "Models\\FBX\\prop_mushroomcloudstem", 8);                

                // Procedural meshes have no content path. They are registered under short names by
                // hand, and their ids are set directly instead of going through MakeModel.
                RefractionSphereModel = MeshUtility.CreateSphere(Detour.Gm.GraphicsDevice, refraction, Content.Load<Texture2D>("Models\\Textures\\prop_noise"));
                RefractionSphereModel.ModelId = 9;
                ModelIDToModel.Add(9, RefractionSphereModel);
                if (!ModelNameToMID.ContainsKey("refsphere"))
                    ModelNameToMID.Add("refsphere", 9);

                // The three-argument overload registers the id and the name but leaves
                // ModelTypeToModelID and the model's ModelType unchanged. Props such as this one
                // cannot be looked up by type.
                CannonBlastModel = MakeModel(Content, "Models\\FBX\\prop_cannonblast", 10);

                // The base truck takes id 11, and its skins take the block 40 to 53, one id per
                // skin in line order.
                TruckModel = MakeModel(Content, "Models\\FBX\\prop_truck", 11);
                TruckModelBrickSkin = MakeModel(Content, "Models\\FBX\\prop_truck_brickskin", 40);
                TruckModelCamoSkin = MakeModel(Content, "Models\\FBX\\prop_truck_camoskin", 41);
                TruckModelAquariumSkin = MakeModel(Content, "Models\\FBX\\prop_truck_aquarium", 42);
                TruckModelCarnivalSkin = MakeModel(Content, "Models\\FBX\\prop_truck_carnival", 43);
                TruckModelEvilSkin = MakeModel(Content, "Models\\FBX\\prop_truck_evil", 44);
                TruckModelGirlySkin = MakeModel(Content, "Models\\FBX\\prop_truck_girly", 45);
                TruckModelHippySkin = MakeModel(Content, "Models\\FBX\\prop_truck_hippy", 46);
                TruckModelHolySkin = MakeModel(Content, "Models\\FBX\\prop_truck_holy", 47);
                TruckModelHotrodSkin = MakeModel(Content, "Models\\FBX\\prop_truck_hotrod", 48);
                TruckModelMedievalSkin = MakeModel(Content, "Models\\FBX\\prop_truck_medieval", 49);
                TruckModelSkeletonSkin = MakeModel(Content, "Models\\FBX\\prop_truck_skeleton", 50);
                TruckModelToxicSkin = MakeModel(Content, "Models\\FBX\\prop_truck_toxic", 51);
                TruckModelDetourSkin = MakeModel(Content, "Models\\FBX\\prop_truck_detour", 52);
                TruckModelValentineSkin = MakeModel(Content, "Models\\FBX\\prop_truck_valentine", 53);

                // The truck bubble uses the same sphere builder as the refraction sphere but a
                // different shader. The shared prop_noise texture is loaded again by path here.
                TruckBubbleModel = MeshUtility.CreateSphere(Detour.Gm.GraphicsDevice, Content.Load<Shader>("Models\\Shaders\\TruckBubbleShader"), Content.Load<Texture2D>("Models\\Textures\\prop_noise"));
                TruckBubbleModel.ModelId = 12;
                ModelIDToModel.Add(12, TruckBubbleModel);
                if (!ModelNameToMID.ContainsKey("bubsphere"))
                    ModelNameToMID.Add("bubsphere", 12);

                // The flat overlays are registered in two id blocks: 500 to 506 for effect and
                // range planes, and 600 to 602 for ground and start markers. Each is stored by id
                // and under a short name, following the same pattern as the spheres.
                EMPBombRippleModel = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaShader, Content.Load<Texture2D>("Effects\\mushroomcloud_blast"));
                EMPBombRippleModel.ModelId = 500;
                ModelIDToModel.Add(500, EMPBombRippleModel);
                if (!ModelNameToMID.ContainsKey("emprip"))
                    ModelNameToMID.Add("emprip", 500);

                // The turret range ring is drawn as two planes, 501 and 502, each with its own
                // texture and the alpha-test shader. The blast, reticle, foam and marker planes
                // use the blended alpha shader instead.
                TurretCircleModel = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaTestShader, Content.Load<Texture2D>("Models\\Textures\\turretradius"));
                TurretCircleModel.ModelId = 501;
                ModelIDToModel.Add(501, TurretCircleModel);
                if (!ModelNameToMID.ContainsKey("scancirc"))
                    ModelNameToMID.Add("scancirc", 501);

                TurretCircleModelBack = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaTestShader, Content.Load<Texture2D>("Models\\Textures\\turretradius_under"));
                TurretCircleModelBack.ModelId = 502;
                ModelIDToModel.Add(502, TurretCircleModelBack);
                if (!ModelNameToMID.ContainsKey("scancirc_back"))
                    ModelNameToMID.Add("scancirc_back", 502);
               
                BombReticleModel = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaShader, Content.Load<Texture2D>("GUI\\bomb_reticle"));
                BombReticleModel.ModelId = 503;
                ModelIDToModel.Add(503, BombReticleModel);
                if (!ModelNameToMID.ContainsKey("bombret"))
                    ModelNameToMID.Add("bombret", 503);

                EMPReticleModel = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaShader, Content.Load<Texture2D>("GUI\\emp_reticle"));
                EMPReticleModel.ModelId = 504;
                ModelIDToModel.Add(504, EMPReticleModel);
                if (!ModelNameToMID.ContainsKey("empret"))
                    ModelNameToMID.Add("empret", 504);


                // Both foam planes use the same texture but are separate Model objects with ids
                // 505 and 506, so each can carry its own effect settings.
                FoamModel1 = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaShader, Content.Load<Texture2D>("Particles\\particle_centerfoam"));
                FoamModel1.ModelId = 505;
                ModelIDToModel.Add(505, FoamModel1);
                if (!ModelNameToMID.ContainsKey("foam1"))
                    ModelNameToMID.Add("foam1", 505);

				FoamModel2 = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaShader, Content.Load<Texture2D>("Particles\\particle_centerfoam"));
				FoamModel2.ModelId = 506;
				ModelIDToModel.Add(506, FoamModel2);
				if (!ModelNameToMID.ContainsKey("foam2"))
					ModelNameToMID.Add("foam2", 506);

                NoBuildZoneModel = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaShader, Content.Load<Texture2D>("GUI\\nobuildzone"));
                NoBuildZoneModel.ModelId = 600;
                ModelIDToModel.Add(600, NoBuildZoneModel);
                if (!ModelNameToMID.ContainsKey("nobld"))
                    ModelNameToMID.Add("nobld", 600);

				GoArrowModel = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaShader, Content.Load<Texture2D>("GUI\\goarrow"));
				GoArrowModel.ModelId = 601;
				ModelIDToModel.Add(601, GoArrowModel);
				if (!ModelNameToMID.ContainsKey("goarrow"))
					ModelNameToMID.Add("goarrow", 601);

				GoTextModel = MeshUtility.CreatePlane(Detour.Gm.GraphicsDevice, alphaShader, Content.Load<Texture2D>("GUI\\gotext"));
				GoTextModel.ModelId = 602;
				ModelIDToModel.Add(602, GoTextModel);
				if (!ModelNameToMID.ContainsKey("gotext"))
					ModelNameToMID.Add("gotext", 602);

                // The turrets and the scanner tower are loaded without a type. IsAirTurretTest and
                // the other tests still work because they compare references, but
                // ModelTypeToModelID has no entries for these types. DonutShop, on the next lines,
                // does get a type.
                TurretAirModel = MakeModel(Content, "Models\\FBX\\tile_airturret", 13);
                ScannerTowerModel = MakeModel(Content, "Models\\FBX\\tile_satellite", 14);
                TurretBaseModel = MakeModel(Content, "Models\\FBX\\tile_baseturret", 15);
                TurretGroundModel = MakeModel(Content, "Models\\FBX\\tile_groundturret", 16);
                DonutShopModel = MakeModel(Content, "Models\\FBX\\tile_donutshop", 17,ModelType.DonutShop);
                StreetSweeperModel = MakeModel(Content, "Models\\FBX\\prop_streetsweeper", 18);
                PoliceModel = MakeModel(Content, "Models\\FBX\\prop_policecar", 19);
                DynamiteModel = MakeModel(Content, "Models\\FBX\\prop_dynamite", 20);
                
                // The large bomb prop backs MissileModel. Both bombs are typed Undefined in
                // ModelNameToModelType, so their instances resolve TheType to Undefined.
                MissileModel = MakeModel(Content, "Models\\FBX\\prop_largebomb", 21);
                EmpBombModel = MakeModel(Content, "Models\\FBX\\prop_empbomb", 22);

                NailsModel = MakeModel(Content, "Models\\FBX\\prop_nails", 23);
                MountainModel = MakeModel(Content, "Models\\FBX\\tile_mountain", 24,ModelType.Mountain);
                JaggedMountainModel = MakeModel(Content, "Models\\FBX\\tile_jaggedmountain", 25,ModelType.JaggedMountain);
                RockyModel = MakeModel(Content, "Models\\FBX\\tile_rocky", 26,ModelType.Rocks);

                // Only the first protestor model registers ModelType.Protestors, so
                // ModelTypeToModelID maps Protestors to id 60. Models 61 to 63 keep whatever
                // ModelType Content.Load produced.
                ProtestorsModel1 = MakeModel(Content, "Models\\FBX\\prop_protestors1", 60,ModelType.Protestors);
                ProtestorsModel2 = MakeModel(Content, "Models\\FBX\\prop_protestors2", 61);
                ProtestorsModel3 = MakeModel(Content, "Models\\FBX\\prop_protestors3", 62);
                ProtestorsModel4 = MakeModel(Content, "Models\\FBX\\prop_protestors4", 63);

                WetlandsModel = MakeModel(Content, "Models\\FBX\\tile_wetlands", 27, ModelType.Wetlands);
                CityModel = MakeModel(Content, "Models\\FBX\\tile_city", 28, ModelType.City);
                TreesModel = MakeModel(Content, "Models\\FBX\\tile_trees", 29, ModelType.Trees);
                GarageModel = MakeModel(Content, "Models\\FBX\\tile_garage", 30, ModelType.AddOnGarage);
                MineModel = MakeModel(Content, "Models\\FBX\\tile_goldmine", 31, ModelType.AddOnMine);
                RoadblockModel = MakeModel(Content, "Models\\FBX\\prop_roadblock", 32,ModelType.RoadBlock);
                RubbleModel = MakeModel(Content, "Models\\FBX\\tile_rubble", 33, ModelType.Rubble);
                BridgeModel = MakeModel(Content, "Models\\FBX\\tile_bridge", 34, ModelType.Bridge);

                // The road variants occupy ids 70 to 77, and every one is stamped with
                // ModelType.Road, which is what IsRoadwayTest checks.
                RoadStraightModel = MakeModel(Content, "Models\\FBX\\tile_roaddefault", 70, ModelType.Road);
                RoadStraightModel2 = MakeModel(Content, "Models\\FBX\\tile_roaddefault2", 71, ModelType.Road);
                RoadTurnModel = MakeModel(Content, "Models\\FBX\\tile_roadturn", 72, ModelType.Road);
                RoadTriModel = MakeModel(Content, "Models\\FBX\\tile_roadtri", 73, ModelType.Road);
                RoadQuadModel = MakeModel(Content, "Models\\FBX\\tile_roadquad", 74, ModelType.Road);
                // Ids 75 and 76 are assigned out of line order. Id 75 belongs to tile_roadend and
                // id 76 to tile_roadnone.
                RoadLoneModel = MakeModel(Content, "Models\\FBX\\tile_roadnone", 76, ModelType.Road);
                RoadEndModel = MakeModel(Content, "Models\\FBX\\tile_roadend", 75, ModelType.Road);
                SuburbiaModel = MakeModel(Content, "Models\\FBX\\tile_suburbia", 77, ModelType.Road);

                FarmModel = MakeModel(Content, "Models\\FBX\\tile_farm", 78, ModelType.Farm);

                // The two pointer props take ids 100 and 101, well apart from the tile and prop
                // blocks.
                PointerConeModel = MakeModel(Content, "Models\\FBX\\prop_pointer", 100);
                PointerJackhammerModel = MakeModel(Content, "Models\\FBX\\prop_pointer2", 101);
            }
        }        

        /// <summary>
        /// Loads a model, stamps the id on it and records it by id and by path. Any exception,
        /// whether a failed load or an id already in ModelIDToModel, is swallowed and gives null,
        /// so callers must allow for a null result.
        /// </summary>
        private static Model MakeModel(ContentManager Content, string path, int id)
        {
            try
            {
                Model mdl = Content.Load<Model>(path);
                mdl.ModelId = id;
                // Adding by id comes before the name map, so a duplicate id throws here and leaves
                // the name map unchanged.
                ModelIDToModel.Add(id, mdl);
                // The name map keeps the first id registered for a path. A duplicate path never
                // replaces it.
                if (!ModelNameToMID.ContainsKey(path))
                    ModelNameToMID.Add(path, id);
                return mdl;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds type registration on top of the three-argument overload. When that call returns
        /// null, the type-to-id entry has already been added, and setting ModelType on the null
        /// model throws. The catch below then returns null.
        /// </summary>
        private static Model MakeModel(ContentManager Content, string path, int id, ModelType detourModelType)
        {
            try
            {
                Model mdl = MakeModel(Content, path, id);
                // The first id registered for a type is kept. For example, Road stays at 70 even
                // though 71 to 77 also pass Road.
                if (!ModelTypeToModelID.ContainsKey(detourModelType))
                    ModelTypeToModelID.Add(detourModelType, id);
                mdl.ModelType = (int)detourModelType;
                return mdl;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
        #region Scene Creation

        public static DetourModel GetInstance(Scene scn, Model model, ref Matrix world)
        {
            // The caller's matrix is passed by ref to the scene. This overload and the next differ
            // only in where the world matrix comes from.
            return scn.CreateInstance<DetourModel>(model, ref world);
        }

        public static DetourModel GetInstance(Scene scn, Model model)
        {
            // Uses a fresh local identity matrix, so, unlike the int overload, no shared static is
            // passed by ref.
            Matrix world = Matrix.Identity;
            return scn.CreateInstance<DetourModel>(model, ref world);
        }

        public static DetourModel GetInstance(Scene scn, int modelId)
        {
            // Uses the shared IdentityMat by ref. Changing that static field would move every
            // instance created through this overload.
            return scn.CreateInstance<DetourModel>(ModelIDToModel[modelId], ref IdentityMat, (modelId != GrassModel.ModelId && modelId != DynamiteModel.ModelId));
        }

        public DetourModel()
        {

        }
        #endregion

        #region Overrides
        public override void Dispose()
        {
            base.Dispose();
        }

        public override bool IsEqual(ModelInstance other)
        {
            DetourModel casted = other as DetourModel;
            if ((object)casted == null)
                return false;

            // These are the same settings that HashKey encodes. For each field that affects
            // appearance, equality and the key have to agree, so both methods must be changed
            // together when a setting is added.
            return (base.IsEqual(other)
                && teamColor.Equals(casted.teamColor)
                && casted.castsShadows == this.castsShadows
                && casted.isBlueprint == this.isBlueprint
                && casted.tint == this.tint
                && casted.alpha == this.alpha);
                                
        }

        public override string HashKey()
        {
            // Each setting is added only when it differs from its default, except castsShadows,
            // which adds "s" when true. For example, a team colour of (1, 0, 0), shadows on, no
            // blueprint, the default tint and alpha 0.5 append "DetMod", then "t1,0,0", "s" and
            // "a0.5".
            return base.HashKey() + "DetMod"
                + (teamColor != Vector3.One ? "t" + teamColor.X + "," + teamColor.Y + "," + teamColor.Z : "")
                + (castsShadows ? "s" : "")
                + (isBlueprint ? "b" : "")
                + (tint != Vector3.One ? "i" + tint.X + "," + tint.Y + "," + tint.Z : "")
                + (alpha != 1 ? "a" + alpha : "");
        }
        #endregion

        #region Special UI Helper

        public static void DrawRotationModelIcon(int modelId, ref Matrix WorldMatrix, int x, int y, int w, int h, float rot, Color highlightColor)
        {
            // Viewport is a struct, so v is an independent copy. Changing v leaves vp intact for
            // the restore in the finally block.
            Viewport vp = Detour.Gm.GraphicsDevice.Viewport;
            Viewport v = vp;

            try
            {
                v.X = x;
                v.Y = y;
                v.Width = w;
                v.Height = h;

                // Skips icons that spill outside the current viewport. Setting a viewport outside
                // the render target bounds raises an error in XNA.
                if (!new Rectangle(vp.X, vp.Y, vp.Width, vp.Height).Contains(new Rectangle(v.X, v.Y, v.Width, v.Height)))
                    return;   
                
                Detour.Gm.GraphicsDevice.Viewport = v;

                Camera camera = new Camera();

                // The rotation is applied after WorldMatrix, so the model spins about the world Y
                // axis through the origin, after its own placement.
                Matrix thisMat = WorldMatrix * Matrix.CreateRotationY(rot);

                // A fixed camera looks at the origin from above and in front. The 0.7 radian field
                // of view and the near and far planes of 4 and 50000 frame a tile-sized model.
                camera.View = Matrix.CreateLookAt(new Vector3(0, 500, 1000), Vector3.Zero, Vector3.Up);
                // An aspect ratio of 1.0 assumes square icons. A w differing from h stretches the
                // preview.
                camera.Projection = Matrix.CreatePerspectiveFieldOfView(0.7f, 1.0f, 4f, 50000f);

                // The lookup sits inside the try, so an unknown id throws KeyNotFoundException but
                // the viewport is still restored.
                Model model = ModelIDToModel[modelId];

                // This writes onto the shared Model's effect, not onto an instance. The highlight
                // colour therefore stays on the model after the call. For example, a highlight
                // alpha of 128 gives 128 / 255 ≈ 0.5.
                model.Effect.Color = highlightColor.ToVector3();
                model.Effect.Alpha = highlightColor.A / 255.0f;

                // The two shader handles are fetched once and cached in the static fields below,
                // then reused on every later icon draw.
                if (lightingShader == null)
                    lightingShader = Shader.GetShader<LightingShader>();

                // Shadow lookup is turned off for the preview and turned back on below. An
                // exception between these points leaves both shaders with LookupShadows false,
                // because the finally block only restores the viewport.
                lightingShader.LookupShadows = false;
                lightingShader.DrawBlueprint = false;

                if (grassShader == null)
                    grassShader = Shader.GetShader<GrassShader>();

                // The cast requires GrassShader to be a LightingShader, so the same LookupShadows
                // switch can be applied to the grass pass.
                grassShader.Size = 1.0f;
                ((LightingShader)grassShader).LookupShadows = false;
                // Forces daytime lighting for the icon and then restores the caller's weather.
                // This restore is also skipped if drawing throws.
                Weather.WeatherType previous = Weather.Current;

                Weather.Current = Weather.WeatherType.Day;

                // The model is drawn twice, once with the Color technique and once with
                // Transparents (the grass). Each pass needs its own Begin/End pair.
                Shader.CurrentTechnique = TechniqueIndex.Color;
                Shader.Begin();
                model.Draw(camera, ref thisMat, Color.White);
                Shader.End();

                Shader.CurrentTechnique = TechniqueIndex.Transparents;
                Shader.Begin();
                model.Draw(camera, ref thisMat, Color.White);
                Shader.End();

                Weather.Current = previous;

                lightingShader.LookupShadows = true;
                ((LightingShader)grassShader).LookupShadows = true;
            }
            finally
            {
                Detour.Gm.GraphicsDevice.Viewport = vp;
            }
        }

        /// <summary>
        /// Lazily set on the first DrawRotationModelIcon call and shared by all later calls. They
        /// stay null until then.
        /// </summary>
        private static LightingShader lightingShader = null;
        private static GrassShader grassShader = null;
        #endregion
    }
}
